/*
 * Data contract subclass of TM1RuleDefn that adds no members of its own.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using RenneNia;


namespace ESObjects
{
    [DataContract]
    public class ESRuleDefn : TM1RuleDefn
    {
        public ESRuleDefn() : base()
        {
        }
    }
}
