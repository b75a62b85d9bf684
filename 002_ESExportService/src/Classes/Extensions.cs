namespace ESExportService.Classes
{
    using System.Runtime.Serialization;
    using System.IO;

    public static class Extensions
    {
        /// <summary>
        /// Clones an object (useful for noninherited collections: ESConfig
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T Clone<T>(this T obj)
        {
            // A null input is returned as is.
            if (obj == null)
                return obj;
            using (var ms = new MemoryStream())
            {
                // Uses the runtime type, not T, so derived types keep their real type in the copy.
                var serializer = new DataContractSerializer(obj.GetType());
                serializer.WriteObject(ms, obj);
                // The stream is rewound before reading back; otherwise ReadObject would start at
                // the end.
                ms.Position = 0;

                return (T)serializer.ReadObject(ms);
            }
        }

    }
}
