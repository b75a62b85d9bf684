/*
 * Keeps a process-wide map from type names to Type objects in one synchronized Hashtable shared by
 * all static members, so every instance sees the same entries.
 */
using System;
using System.Collections;


namespace ESDynamicWCFService.Core
{
    public class TypeCache
    {
  
        private static Hashtable _typeCache = Hashtable.Synchronized(new Hashtable());
        public TypeCache() { }

        /// <summary>
        /// Add a datatype to the cache
        /// </summary>
        public static void Add(String typeName, Type type)
        {

            // Hashtable.Add throws on a duplicate or null name; callers can check Contains first.
            _typeCache.Add(typeName, type);
        }

        /// <summary>
        /// Remove a type from the cache.
        /// </summary>
        public static void Remove(String typeName)
        {

            _typeCache.Remove(typeName);
        }

        public static bool CheckCache(string typeName, out Type type)
        {
            // On a miss, type is left as typeof(object) and false is returned.
            type = typeof(object);
            bool typeFound = _typeCache.ContainsKey(typeName);
            if (typeFound)
                type = (Type)_typeCache[typeName];
            return (typeFound);
        }
        public static bool Contains(string typeName)
        {
            return (_typeCache.ContainsKey(typeName));
        }

    }
}
