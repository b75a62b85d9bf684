    /*
     * Deep-copies an object by writing it with DataContractSerializer into memory and reading it
     * back. PreserveObjectReferences keeps shared references and cycles intact in the copy.
     */
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    public static class Extensions
    {
        public static T Clone<T>(T obj)
        {
            MemoryStream stream = null;
            DataContractSerializer serializer = null;

            using (stream = new MemoryStream())
            {
                object result = null;

                // The runtime type keeps derived types intact. A null obj falls back to T and
                // comes back as null.
                Type type = obj == null ? typeof(T) : obj.GetType();
                serializer = new DataContractSerializer(type, new DataContractSerializerSettings { PreserveObjectReferences = true });
                serializer.WriteObject(stream, obj);
                stream.Position = 0;
                result = serializer.ReadObject(stream);

                return (T)result;
            }
        }
    }
