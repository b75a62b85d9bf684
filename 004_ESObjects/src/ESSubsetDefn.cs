/*
 * A subset definition from the subset config: dimension, web method, sort order and publication
 * flags on top of ESDimensionDefn. The sort order can be set from text through
 * SortDirectionString, and GetMethodName derives the name the subset is called by.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using RenneNia;

namespace ESObjects
{
    [Serializable]
    [XmlSerializerFormat]
    [DataContract]
    public class ESSubsetDefn : ESDimensionDefn
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public ESSubsetSortDirection SortDirection;

        public ESSubsetDefn()
        {
            SortDirection = ESSubsetSortDirection.None;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Version { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Namespace { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [XmlAttribute]
        public string DimName { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [XmlAttribute]
        public string WebMethod { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Active { get; set; }

        /// <summary>
        /// IsPublished and Private set EmitDefaultValue, so false is still written to data
        /// contracts, unlike the other members.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IsPublished { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool Private { get; set; }

        /// <summary>
        /// Write-only and case-insensitive: "DESC" gives DESC, while "descending", null or "" gives
        /// None.
        /// </summary>
        public string SortDirectionString
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SortDirection = ESSubsetSortDirection.None;
                }
                else if (value.ToLower() == "asc")
                    SortDirection = ESSubsetSortDirection.ASC;
                else if (value.ToLower() == "desc")
                    SortDirection = ESSubsetSortDirection.DESC;
                else
                    SortDirection = ESSubsetSortDirection.None;
            }
        }

        /// <summary>
        /// Returns WebMethod cleaned by TextUtils.CleanName, or Name cleaned when WebMethod is
        /// empty. The result is stored back into WebMethod, so once it is set, a later change to
        /// Name no longer affects it. When both are empty, it returns that empty value.
        /// </summary>
        public string GetMethodName()
        {
            if (!string.IsNullOrEmpty(WebMethod))
                WebMethod = TextUtils.CleanName(WebMethod);
            else
                if (!string.IsNullOrEmpty(Name))
                WebMethod = TextUtils.CleanName(Name);
            return WebMethod;
        }
    }
}
