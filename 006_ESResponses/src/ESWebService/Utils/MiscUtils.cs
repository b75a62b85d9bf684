/*
 * Helpers for the web service: JSON serialization of any object, writing text pieces that each end
 * in a carriage return, running an ODBC query that may be encrypted, and lenient number parsing.
 */
using EvviTix.ES;
using RenneNia;
using ESObjects;
using ESWebService.Utils;
using Parser;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace ESWebService.Utils
{
    public static partial class MiscUtils
    {
        public static string GetJson<T>(this T t)
        {
            // Serializes using the object's runtime type, so a derived type keeps its own
            // data-contract members. A null t throws at GetType.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(t.GetType());
            MemoryStream stream = new MemoryStream(); ser.WriteObject(stream, t);
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            string s = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            return s;
        }

        public static void PipeWriteLine(this StreamWriter writer, string s)
        {
            int idx = -1;
            if (writer != null)
            {
                // Each CRLF becomes a single CR, and the piece ends with one CR, so a lone CR
                // separates pieces. For example, "a\r\nb" is written as "a\rb\r". A null writer
                // writes nothing.
                while ((idx = s.IndexOf("\r\n", 0)) >= 0)
                {
                    writer.Write(s.Substring(0, idx));
                    writer.Write("\r");
                    s = s.Substring(idx + 2);
                }
                writer.Write(s);
                writer.Write("\r");
            }
        }

        public static System.Data.IDataReader RunDbQuery(string dsn, string sql, string password = "", string dsnAlias = "")
        {
            IDataReader reader = null;

            // With a password, the SQL text is decrypted first, and any decryption failure is
            // reported as an incorrect password.
            if (!string.IsNullOrEmpty(password))
            {
                try
                {
                    sql = MiscUtils.Decrypt(sql, password, null, null, true);
                }
                catch (Exception exc)
                {
                    throw new Exception("Password appears to be incorrect.");
                }

            }
            var db = new RenneNia.ODBC(dsn);
            reader = db[sql];
            return reader;
        }

        public static double CharsToDouble(char[] chars)
        {
            string temp = new string(chars);
            double result = 0;
            double i;
            // Input that does not parse yields 0, using the current culture. For example, "1.5"
            // gives 1.5 and "x" gives 0.
            if (double.TryParse(temp, out i))
            {
                result = i;
            }
            return result;
        }
    }
}
