/*
 * Exposes TM1ChoreDefn under its own data contract without adding members.
 */
using System.Runtime.Serialization;

namespace ESObjects
{
	[DataContract]
	public class ESChoreDefn : TM1ChoreDefn
	{
	}
}
