/*
 * Describes one dimension for a request: how its members are chosen (subset name, MDX, library, or
 * an explicit member list), plus requested attributes and an alias, all serialized as a data
 * contract. GetMemberSelectionMethod checks the four selection sources in a fixed priority and
 * returns a short text for the first one set. ClearMemberSelections and AssignMemberSelections
 * reset or copy exactly those four sources and leave the other fields alone.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace ESObjects
{
    [Serializable()]
    [DataContract]
    [KnownType(typeof(ESTitleDefn))]
    [KnownType(typeof(ESRowDefn))]
    [KnownType(typeof(ESColumnDefn))]
    [XmlSerializerFormat]
    public class TM1DimensionDefn : ESBase
    {
        /// <summary>
        /// name of the dimension
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string Name { get; set; }

        /// <summary>
        /// MDX to select dimension members
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string MDX { get; set; }

        /// <summary>
        /// Subset to select dimension members
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public string Subset { get; set; }

        /// <summary>
        /// Library dynamic member selection method
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public ESLibrary Library { get; set; }

        /// <summary>
        /// Members selected from the dimension
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        [System.Xml.Serialization.XmlArrayItem(Namespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public ESDimensionMemberList Members { get; set; }

        /// <summary>
        /// Requested attributes
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 6)]
        public List<ESAttributeDefn> Attributes { get; set; }

        /// <summary>
        /// Alias to apply to the dimension
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 7)]
        public string Alias { get; set; }

        /// <summary>
        /// Priority is Subset, then MDX, then Library name, then Members, so a later source is
        /// ignored whenever an earlier one is non-empty. When none is set it returns an empty
        /// string and selectionMethod stays None.
        /// </summary>
        public string GetMemberSelectionMethod(out MemberSelectionMethod selectionMethod, int memberLimit = 10)
        {
            selectionMethod = MemberSelectionMethod.None;

            if (!string.IsNullOrEmpty(Subset))
            {
                selectionMethod = MemberSelectionMethod.Subset;
                return Subset;
            }
            else if (!string.IsNullOrEmpty(MDX))
            {
                selectionMethod = MemberSelectionMethod.MDX;
                return MDX;
            }
            else if (Library != null && !string.IsNullOrEmpty(Library.Name))
            {
                selectionMethod = MemberSelectionMethod.Library;
                return Library.Name;
            }
            else if (Members != null && Members.Count > 0)
            {
                // limit to avoid long status strings
                string membersMsg = "";
                var memberCount = 0;

                // The limit is checked after a member is appended, so the member reached when
                // memberCount equals memberLimit is still included. For example, with the default
                // 10, a list of 15 members yields the first eleven names. A memberLimit of zero or
                // less lists every member.
                foreach (string member in Members)
                {
                    membersMsg += member;

                    if (memberLimit > 0 && memberCount >= memberLimit)
                    {
                        break;
                    }

                    membersMsg += ",";
                    memberCount++;
                }

                // Strips the separator left after the last member when the loop ends without
                // reaching the limit. A member name that itself ends in commas loses them too.
                membersMsg = membersMsg.TrimEnd(',');

                selectionMethod = MemberSelectionMethod.Member;
                return membersMsg;
            }

            return "";
        }

        /// <summary>
        /// After this, GetMemberSelectionMethod reports None. Members becomes an empty list rather
        /// than null, and Name, Attributes and Alias are kept.
        /// </summary>
        public void ClearMemberSelections()
        {
            Library = null;
            Subset = "";
            MDX = "";
            Members = new ESDimensionMemberList();
        }

        /// <summary>
        /// Takes all four sources from dimDefn, empty ones included, so any earlier selection here
        /// is replaced entirely. A null dimDefn throws NullReferenceException.
        /// </summary>
        public void AssignMemberSelections(TM1DimensionDefn dimDefn)
        {
            Library = dimDefn.Library;
            MDX = dimDefn.MDX;
            Members = dimDefn.Members;
            Subset = dimDefn.Subset;
        }

        /// <summary>
        /// MDX, Subset, Alias and Library stay null; GetMemberSelectionMethod treats null the same
        /// as empty.
        /// </summary>
        public TM1DimensionDefn()
        {
            Attributes = new List<ESAttributeDefn>();
            Members = new ESDimensionMemberList();
            Name = "";
        }
    }
}
