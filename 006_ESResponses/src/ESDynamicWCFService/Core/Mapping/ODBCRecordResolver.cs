/*
 * Resolves one destination member from a list of name/value tuples: it returns the value of the
 * first tuple whose cleaned name equals the member name, ignoring case, and null when no tuple
 * matches.
 */
using AutoMapper;
using RenneNia;
using ESObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using ESWebService.Utils;

namespace ESDynamicWCFService.Core.Mapping
{
	public class ODBCRecordResolver : ValueResolver<List<SerializableTuple>, object>
	{
		private string _propertyName = "";

		public ODBCRecordResolver(string propertyName)
		{
			this._propertyName = propertyName;
		}

		protected override object ResolveCore(List<SerializableTuple> source)
		{
			SerializableTuple tuple = source.FirstOrDefault(x => TextUtils.CleanName(x.Name).ToLower() == this._propertyName.ToLower());
			if (tuple != null)
			{
				return tuple.Value;
			}

			return null;
		}
	}
}
