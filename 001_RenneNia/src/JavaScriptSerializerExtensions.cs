/*
 * Independent extension helpers with no shared state. One turns a JSON object string into nested
 * ExpandoObjects for dynamic member access. Another makes a deep copy through a binary
 * serialization round trip. The third lists every cookie in a CookieContainer by reading its
 * private domain table through reflection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Dynamic;
using System.IO;

namespace RenneNia
{
    public static class JavaScriptSerializerExtensions
    {
        public static object DeserializeDynamic(this JavaScriptSerializer serializer, string value)
        {
            // The JSON must be an object at the top level, because it is deserialized as a
            // dictionary.
            IDictionary<string, object> dictionary = serializer.Deserialize<IDictionary<string, object>>(value);

            return GetExpando(dictionary);
        }

        private static ExpandoObject GetExpando(IDictionary<string, object> dictionary)
        {
            IDictionary<string, object> expando = new ExpandoObject();

            foreach (var item in dictionary)
            {
                // Only nested objects are converted recursively. Arrays are stored as the
                // serializer returned them, so objects inside arrays stay dictionaries.
                var dictionaryItem = item.Value as IDictionary<string, object>;
                if (dictionaryItem != null)
                {
                    expando.Add(item.Key, GetExpando(dictionaryItem));
                }
                else
                {
                    expando.Add(item.Key, item.Value);
                }
            }

            return (ExpandoObject)expando;
        }

        public static T Clone<T>(this T obj)
        {
            // The object and everything it references must be marked serializable, as Parameter
            // is, or Serialize throws. Position is reset to 0 so that Deserialize reads from the
            // start of the stream.
            using (var ms = new System.IO.MemoryStream())
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, obj);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }

        //
        // Return a list of the cookies inside of a CookieContainer instance
        //
        //      The built-in CookieContainer class doesn't provide any way of doing this.
        //
        public static List<System.Net.Cookie> List(this System.Net.CookieContainer container)
        {
            var cookies = new List<System.Net.Cookie>();
            // Reads the non-public m_domainTable field by name. The Values property of each entry
            // yields the CookieCollection objects walked below.
            Hashtable table = (Hashtable)container.GetType().InvokeMember("m_domainTable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance, null, container, null);
            foreach (string key in table.Keys)
            {
                var item = table[key];
                foreach (object collection in (System.Collections.ICollection)item.GetType().GetProperty("Values").GetGetMethod().Invoke(item, null))
                {
                    foreach (System.Net.Cookie cookie in (System.Net.CookieCollection)collection)
                    {
                        cookies.Add(cookie);
                    }
                }
            }
            return cookies;
        }
    }
}
