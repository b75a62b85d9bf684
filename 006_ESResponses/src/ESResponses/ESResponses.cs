/*
 * Defines the data contract shapes that the service operations return. Each derives from
 * ESBaseResponse and, where it has one, adds a Results member typed to the operation's payload:
 * text, a flag, a count, a subset, a view, a definition, a list or a table. Classes with no body
 * serialize exactly as the base response. Several view responses add an IsAboveThreshold flag that
 * is always written. A few constructors pre-fill Results so it starts non-null.
 */
using ESObjects;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ESResponses
{
    #region TM1 Models

    [DataContract]
    public class TM1ServerNameResponse : ESBaseResponse
    {
        /// <summary>
        /// With EmitDefaultValue false, a null Results is left out of the output instead of being
        /// written as nil. IsRequired false lets a reader accept its absence. Every Results member
        /// below uses the same pair.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public String Results { get; set; }
    }

    [DataContract]
    public class TM1UserNameResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public String Results { get; set; }
    }

    [DataContract]
    public class TM1IsAdminResponse : ESBaseResponse
    {
        /// <summary>
        /// For a value type the default is omitted too: a false result produces no Results element,
        /// so a reader must treat a missing element as false.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Boolean Results { get; set; }
    }

    /// <summary>
    /// Has no members of its own, so only the base response members are serialized.
    /// </summary>
    [DataContract]
    public class TM1SystemServerConnectWithCAMNamespaceResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1SystemServerConnectWithCAMPassportResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1SubsetByMDXResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubset Results { get; set; }
    }

    [DataContract]
    public class TM1SubsetByXMLResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1SubsetByDefnResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubset Results { get; set; }
    }

    [DataContract]
    public class TM1SubsetByDefnJSONResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public String Results { get; set; }
    }

    [DataContract]
    public class TM1SubsetDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubsetDefn Results { get; set; }
    }

    [DataContract]
    public class TM1SubsetDefnValidateResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubsetDefn Results { get; set; }
    }

    [DataContract]
    public class TM1SubsetDefnSaveResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1SubsetDefnDeleteResponse : ESBaseResponse
    {
    }


    [DataContract]
    public class TM1SubsetExpressionGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public String Results { get; set; }
    }

    [DataContract]
    public class TM1SubsetMembersResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubset Results { get; set; }
    }

    [DataContract]
    public class TM1SubsetSizeGetResponse : ESBaseResponse
    {
        /// <summary>
        /// Likewise a size of 0 is not written; a missing Results here means zero.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int Results { get; set; }
    }

    [DataContract]
    public class TM1PublishedSubsetListGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESSubsetDefn> Results { get; set; }
    }

    [DataContract]
    public class TM1ConnectViewDefnListGetResponse : ESBaseResponse
    {
        /// <summary>
        /// Unlike the other collection results, this one is an array rather than List&lt;T&gt;. The
        /// data contract serializer writes both as the same collection shape of the element type.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESViewDefn[] Results { get; set; }
    }

    [DataContract]
    public class TM1ConnectExtractTypesGetResponse : ESBaseResponse
    {
        public TM1ConnectExtractTypesGetResponse()
        {
            // Results starts as an empty list and is never null after construction. An empty list
            // is not a default value, so it is still emitted as an empty collection despite
            // EmitDefaultValue false.
            this.Results = new List<SerializableTuple>();
        }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<SerializableTuple> Results { get; set; }
    }

    [DataContract]
    public class TM1ViewByMDXResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESView Results { get; set; }
    }

    [DataContract]
    public class TM1ViewByXMLResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1ViewByDefnResponse : ESBaseResponse
    {
        public TM1ViewByDefnResponse()
        {
            // Assigning false matches the field default. Because the flag is required and always
            // emitted, every response of this type carries it, and it reads false unless set.
            this.IsAboveThreshold = false;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESView Results { get; set; }


        /// <summary>
        /// With no Order set, the data contract serializer writes derived members alphabetically
        /// after the base members, so IsAboveThreshold comes before Results.
        /// </summary>
        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public Boolean IsAboveThreshold { get; set; }


        private Boolean _isCachedVersion;

        /// <summary>
        /// The three ignore attributes keep IsCachedVersion out of data contract,
        /// JavaScriptSerializer and XmlSerializer output. It is lost on any round trip through
        /// these serializers and exists only on the in-memory object.
        /// </summary>
        [IgnoreDataMember]
        [System.Web.Script.Serialization.ScriptIgnore]
        [XmlIgnore]
        public Boolean IsCachedVersion
        {
            get { return _isCachedVersion; }
            set { _isCachedVersion = value; }
        }
    }

    [DataContract]
    public class TM1ViewResponse : ESBaseResponse
    {
        public TM1ViewResponse()
        {
            // Same threshold default as the view-by-definition response, but without the
            // cached-version flag.
            this.IsAboveThreshold = false;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESView Results { get; set; }

        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public Boolean IsAboveThreshold { get; set; }
    }


    [DataContract]
    public class TM1ViewByDefnStringResponse : ESBaseResponse
    {
        public TM1ViewByDefnStringResponse()
        {
            this.IsAboveThreshold = false;
        }

        /// <summary>
        /// Results holds the view as text here rather than as an ESView object.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public String Results { get; set; }


        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public Boolean IsAboveThreshold { get; set; }

    }


    [DataContract]
    public class TM1ViewAddResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public String Results { get; set; }
    }


    [DataContract]
    public class TM1ViewClearResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1ViewDefnGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESViewDefn Results { get; set; }
    }

    [DataContract]
    public class TM1ViewDefnValidateResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESViewDefn Results { get; set; }
    }

    [DataContract]
    public class TM1ViewDefnSaveResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1ViewDefnUpdateResponse : ESBaseResponse
    {
    }

    [DataContract]
    public class TM1ViewDefnDeleteResponse : ESBaseResponse
    {

    }


    [DataContract]
    public class TM1ViewExtractResponse : ESBaseResponse
    {

    }


    [DataContract]
    public class TM1ViewWriteResponse : ESBaseResponse
    {

    }

    [DataContract]
    public class TM1PublishedViewListGetResponse : ESBaseResponse
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESViewDefn> Results { get; set; }
    }

    [DataContract]
    public class TM1PublishedViewNamesGetResponse : ESBaseResponse
    {
        /// <summary>
        /// A list of plain names, unlike the definition lists around it.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<String> Results { get; set; }
    }

    [DataContract]
    public class TM1PublishedViewBySqlResponse : ESBaseResponse
    {
        public TM1PublishedViewBySqlResponse()
        {
            this.IsAboveThreshold = false;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESView Results { get; set; }

        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public Boolean IsAboveThreshold { get; set; }

    }

    [DataContract]
    public class TM1PublishedViewDefnBySqlResponse : ESBaseResponse
    {
        public TM1PublishedViewDefnBySqlResponse()
        {
            // Same always-written threshold flag, paired here with a definition rather than a
            // view.
            this.IsAboveThreshold = false;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESViewDefn Results { get; set; }

        [DataMember(IsRequired = true, EmitDefaultValue = true)]
        public Boolean IsAboveThreshold { get; set; }

    }



    [DataContract]
    public class ESViewBySqlResponse : ESBaseResponse
    {
        public ESViewBySqlResponse()
        {
            // Results starts as an empty table, so callers can add to it without a null check; it
            // is emitted even when empty.
            this.Results = new ESDataTable();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESDataTable Results { get; set; }

    }

    [DataContract]
    public class ESViewColumnsGetResponse : ESBaseResponse
    {
        public ESViewColumnsGetResponse()
        {
            // Same pre-filled pattern, with an empty list of column descriptions.
            this.Results = new List<ESDataColumnInfo>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<ESDataColumnInfo> Results { get; set; }

    }

    #endregion TM1 Models

}
