/*
 * Carries a process definition as a data contract written in Order 2 to 10. The Prolog, MetaData,
 * Data and Epilog scripts are required and always emitted, and the constructor sets each to an
 * empty string so a definition built in code writes "" rather than null for them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    public class TM1ProcessDefn : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public String Name { get; set; }
        /// <summary>
        /// EmitDefaultValue false drops RunAsAdmin when it is false, so only a true value appears
        /// in output.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public bool RunAsAdmin { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public ESProcessDatasource Datasource { get; set; }
        /// <summary>
        /// Parameters is a public field rather than a property, which the data contract serializes
        /// the same way; it starts null.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        public List<ESProcessParameter> Parameters;
        [DataMember(IsRequired = true, EmitDefaultValue = true, Order = 6)]
        public string Prolog { get; set; }
        [DataMember(IsRequired = true, EmitDefaultValue = true, Order = 7)]
        public string MetaData { get; set; }
        [DataMember(IsRequired = true, EmitDefaultValue = true, Order = 8)]
        public string Data { get; set; }
        [DataMember(IsRequired = true, EmitDefaultValue = true, Order = 9)]
        public string Epilog { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 10)]
        public ESProcessWizardData WizardData { get; set; }

        public TM1ProcessDefn()
        {
            Prolog = "";
            MetaData = "";
            Data = "";
            Epilog = "";
        }
    }
}
