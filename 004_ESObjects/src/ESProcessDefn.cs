using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using RenneNia;

namespace ESObjects
{
    /// <summary>
    /// A TurboIntegrator process definition as the web service publishes it: the process and
    /// how its web method runs it (in the background, with notification).
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESProcessDefn : TM1ProcessDefn
    {
        public ESProcessDefn() : base()
        {
            Datasource = new ESProcessDatasource();
            Parameters = new System.Collections.Generic.List<ESProcessParameter>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Version { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string WebMethod { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsPublished { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Active { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool Background { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool Save { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string SuccessNotify { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool NotifyOnSuccess { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool NotifyOnFailure { get; set; }

        /// <summary>
        /// Stores the cleaned web method name into WebMethod, falling back to Name, and returns
        /// it.
        /// </summary>
        public string GetMethodName()
        {
            if (!String.IsNullOrEmpty(WebMethod))
                WebMethod = TextUtils.CleanName(WebMethod);
            else if (!String.IsNullOrEmpty(Name))
                WebMethod = TextUtils.CleanName(Name);
            return WebMethod;
        }
    }
}
