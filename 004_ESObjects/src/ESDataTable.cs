using RenneNia;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
	/// <summary>
	/// (!) This data structure is depricated and should /no longer/ be used. Replaced by RowSet and Member.cs
	/// </summary>
	[DataContract]
	public class ESDataTable
	{

		/// <summary>
		/// EmitDefaultValue is false on every member, so a null CubeName, ViewName or list is left
		/// out of the output, and the receiver sees it as absent.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string CubeName {get; set;}

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string ViewName {get; set;}
		
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESDataColumnInfo> Columns {get; set;}

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<List<ESDataColumn>> Rows {get; set;}


		/// <summary>
		/// The constructor starts with empty lists and names. DataContractSerializer does not run
		/// constructors, so a deserialized table whose members were omitted still has nulls.
		/// </summary>
		public ESDataTable()
		{
			Columns = new List<ESDataColumnInfo>();
			Rows = new List<List<ESDataColumn>>();
			CubeName = "";
			ViewName = "";
		}
	}
}
