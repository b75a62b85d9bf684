/*
 * Holds a TM1 application's descriptive fields as a data contract and keeps the ApplicationType
 * string and the ESApplicationType enum in step. The enum setter rewrites the string.
 * OnSerializing rebuilds the string from the enum before writing, and OnDeserialized parses the
 * string back into the enum after reading. The string is what gets serialized, while code can work
 * with the enum.
 */
using System;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace ESObjects
{
    /// <summary>
    /// TM1 Application
    /// </summary>
    [Serializable()]
    [DataContract]
    public class TM1ApplicationDefn : ESBase
    {
        private ESApplicationType _appType = ESApplicationType.Unknown;

        public TM1ApplicationDefn()
        {
            Name = "";
            SystemName = "";
            ID = "";
            TM1Path = "";
            Reference = "";
            Created = "";
            Modified = "";
            Data = "";
            ApplicationType = "";
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string SystemName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public string ID { get; set; }

        /// <summary>
        /// JavaScriptSerializer skips this property, so JSON produced that way carries only the
        /// ApplicationType string.
        /// </summary>
        [ScriptIgnore]
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public ESApplicationType ApplicationTypeEnum
        {
            get { return _appType; }
            set
            {
                _appType = value;
                // Enum.GetName returns null for a value with no defined name; because
                // EmitDefaultValue is false, ApplicationType is then left out of the output.
                ApplicationType = Enum.GetName(typeof(ESApplicationType), _appType);
            }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        public string TM1Path { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 6)]
        public string Reference { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 7)]
        public string Created { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 8)]
        public string Modified { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 9)]
        public int FileSize { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 10)]
        public string Data { get; set; }

        /// <summary>
        /// Order 11 puts this after ApplicationTypeEnum (Order 4) when reading. If both arrive, the
        /// enum setter first writes this string, the incoming string then replaces it, and
        /// OnDeserialized parses it, so the string value decides the enum.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 11)]
        public string ApplicationType { get; set; }

        /// <summary>
        /// ApplicationType is matched to a name of ESApplicationType ignoring case, or a numeric
        /// string; when it is missing, empty or unmatched the enum is left as it is.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            ESApplicationType parsed;
            if (Enum.TryParse(ApplicationType, true, out parsed))
                ApplicationTypeEnum = parsed;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext ctx)
        {
            // Any value set directly on ApplicationType, rather than through the enum, is
            // overwritten here.
            ApplicationType = Enum.GetName(typeof(ESApplicationType), ApplicationTypeEnum);
        }
    }
}
