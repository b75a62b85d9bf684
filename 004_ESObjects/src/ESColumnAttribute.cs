/*
 * Ties a named value to a list of dimension members and derives a flattened column name from them.
 */
using RenneNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ESObjects
{
	[Serializable]
	[DataContract]
	public class ESColumnAttribute : ESBase
	{
		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public List<ESColumnAttributeDimension> Dimensions;

		#endregion

		public ESColumnAttribute()
		{
			Dimensions = new List<ESColumnAttributeDimension>();
		}

		#region Serializable Members

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Name { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string Value { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string ColumnName { get; set; }

		#endregion

		/// <summary>
		/// Joins the dimension IDs in list order with '|', so IDs A and B give 'A|B'; Dimensions
		/// must not be null.
		/// </summary>
		public string GetFullMemberID()
		{
			return string.Join("|", Dimensions.Select(x => x.ID));
		}

		/// <summary>
		/// Stores in ColumnName the cleaned joined ID followed directly by the cleaned Name, with
		/// no separator.
		/// </summary>
		public void GenerateFlattenedColumnName()
		{
			ColumnName = TextUtils.CleanName(GetFullMemberID()) + TextUtils.CleanName(Name);
		}
	}
}
