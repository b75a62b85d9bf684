using RenneNia;
using QvTM1FormsConnector.WebRef;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace QvTM1FormsConnector.WebRef
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "TM1ObjectType", Namespace = "http://schemas.datacontract.org/2004/07/ESResponses")]
    public enum TM1ObjectType
    {
        [EnumMember]
        None,
        [EnumMember]
        View,
        [EnumMember]
        Process,
        [EnumMember]
        Subset,
        [EnumMember]
        Chore
    }
}
