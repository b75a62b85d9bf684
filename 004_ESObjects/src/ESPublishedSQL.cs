using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ESObjects
{
    /// <summary>
    /// An SQL definition published as a web method, with the response type generated for it.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SQLResponse))]
    public class ESPublishedSQL : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLDefn ODBCDefn { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESResponse Results { get; set; }

        [IgnoreDataMember, XmlIgnore]
        public Type ResponseType { get; set; }

        [IgnoreDataMember, XmlIgnore]
        public bool RegenerateResponseType { get; set; }
    }

    /// <summary>
    /// A stored procedure published as a web method, with the response type generated for it.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SQLResponse))]
    public class ESPublishedStoredProc : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SQLStoredProcedureDefn StoredProcDefn { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESResponse Results { get; set; }

        [IgnoreDataMember, XmlIgnore]
        public Type ResponseType { get; set; }

        [IgnoreDataMember, XmlIgnore]
        public bool RegenerateResponseType { get; set; }
    }
}
