/*
 * Holds config, cache and method replies: a config get holding ESConfig, two replies with no
 * members of their own, a name-availability check, and a list of ParamInfo name and type pairs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESObjects;

namespace ESResponses
{
    /// <summary>
    /// Has no DataContract attribute, so DataContractSerializer serializes it as a plain type using
    /// its public Name and TypeName.
    /// </summary>
    public class ParamInfo
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
    }

    [DataContract]
    public class ESConfigGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESConfig Results { get; set; }
    }

	[DataContract]
    public class ESConfigSaveResponse : ESBaseResponse
    { }

    [DataContract]
    public class ESCacheLoadViewsResponse : ESBaseResponse
    { }

    [DataContract]
    public class ESMethodNameAvailableResponse : ESBaseResponse
    {
        /// <summary>
        /// These defaults hold only for replies built in code, because DataContractSerializer does
        /// not run constructors when deserializing.
        /// </summary>
        public ESMethodNameAvailableResponse()
        {
            IsNameAvailable = true;
            ExistingObjectType = TM1ObjectType.None;
        }
        /// <summary>
        /// Both members are required and written even at their default values, so false and
        /// TM1ObjectType.None still appear in output.
        /// </summary>
        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public bool IsNameAvailable { get; set; }
        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public TM1ObjectType ExistingObjectType { get; set; }
    }

    [DataContract]
	public class TM1MethodParametersResponse : ESBaseResponse
    {
        public TM1MethodParametersResponse()
        {
            // A reply built in code starts with an empty list; a deserialized reply lacking this
            // member holds null.
            Parameters = new List<ParamInfo>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ParamInfo> Parameters { get; set; }
    }
}
