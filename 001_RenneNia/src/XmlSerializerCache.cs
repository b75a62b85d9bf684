using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RenneNia
{
    /// <summary>
    /// A serializer built with a root attribute or a default namespace is not cached by the
    /// framework, and each one loads a new assembly that is never unloaded, so one is kept here
    /// per type, root and namespace.
    /// </summary>
    public static class XmlSerializerCache
    {
        private static readonly Dictionary<string, XmlSerializer> _serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// A null rootName keeps the type's own root; a null rootNamespace takes defaultNamespace.
        /// </summary>
        public static XmlSerializer Get(Type type, string rootName, string rootNamespace = null, string defaultNamespace = null)
        {
            // "\0" stands for null, so that null and "" stay apart.
            string key = string.Join("|", type.AssemblyQualifiedName, rootName ?? "\0", rootNamespace ?? "\0", defaultNamespace ?? "\0");
            lock (_serializers)
            {
                XmlSerializer serializer;
                if (!_serializers.TryGetValue(key, out serializer))
                {
                    XmlRootAttribute root = rootName == null ? null : new XmlRootAttribute(rootName) { Namespace = rootNamespace };
                    serializer = new XmlSerializer(type, null, null, root, defaultNamespace);
                    _serializers[key] = serializer;
                }
                return serializer;
            }
        }
    }
}
