using System.Web;
using System.Web.Script.Serialization;

namespace ESObjects
{
    public enum MemberSelectionMethod
    {
        /// <summary>
        /// How members of a dimension are chosen.
        /// </summary>
        None, MDX, Member, Subset, Library, TurnList,
        // Other names for the members above, as callers use them.
        UsingMDX = MDX, SubsetXMLString = Subset, ElementDefinitions = Member
    }
}
