using AutoMapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using ESObjects;
using RenneNia;
using System.Collections.Concurrent;
using ESWebService.Utils;

namespace ESDynamicWCFService.Core.Mapping
{
	/// <summary>
	/// Registers maps in the static AutoMapper configuration. Every method here calls CreateMap
	/// once per member, and each pass configures only that member on the same type pair.
	/// </summary>
	public class MappingServices
	{
		#region Public Methods

		/// <summary>
		/// Create a type map between the necessary class and the expando object that will be obtained later on
		/// </summary>
		/// <param name="sourceType">Entity type used in the query</param>
		/// <param name="destinationType">Expando Object type where the Entity will be mapped to</param>
		public virtual void Mapping(Type sourceType, Type destinationType)
		{
			// Each public property or field of sourceType is mapped from the member of the same
			// name.
			foreach (MemberInfo propInfo in BuilderHelper.GetProprtiesAndFields(sourceType))
			{
				Mapper.CreateMap(sourceType, destinationType).ForMember(propInfo.Name, opt => opt.MapFrom(propInfo.Name));
			}
		}

		/// <summary>
		/// Create a type map for a complex node
		/// </summary>
		/// <param name="initialType">Entity type used in the query</param>
		/// <param name="dict">Dictionary of Multiplex Entity Column Reference</param>
		/// <param name="nodeType">Multiplex Entity type</param>
		public void FlattenedMapping(Type initialType, Dictionary<string, int> dict, Type nodeType)
		{
			// Obtaining Entity type used in the multiplex entity
			// It is embedded in the generic type, so it is necessary getting the parameter from the type and then the
			// underlying type
			Type genericClass = initialType.GetGenericArguments().First();

			// Member names of nodeType are the keys looked up in dict. A name missing from dict
			// throws KeyNotFoundException.
			IEnumerable<MemberInfo> infos = BuilderHelper.GetProprtiesAndFields(nodeType);
			// A node type with no members still gets a plain map, so a later Map call for this
			// pair finds one.
			if (infos.Count() == 0)
			{
				Mapper.CreateMap(initialType, nodeType);
				return;
			}

			foreach (MemberInfo item in infos)
			{
				// A new resolver is made for each member, because each one keeps its own column
				// index.
				var resolver = GetResolver(genericClass);
				resolver.SetPropertyIndex(dict[item.Name]);

				// Only the ESColumnAttribute resolver also needs the member name.
				if (resolver is ESColumnAttributeResolver)
				{
					resolver.SetPropertyName(item.Name);
				}

				Mapper.CreateMap(initialType, nodeType)
					.ForMember(item.Name, opt => opt.ResolveUsing(resolver as IValueResolver));
			}
		}

		/// <summary>
		/// Create a Mapping between the ESRow class and the Expando Object used to convert each row the auxiliary objects
		/// such as columns and dimensions
		/// </summary>
		/// <param name="rowType"></param>
		/// <param name="dict"></param>
		public void RowMapping(Type rowType, Dictionary<string, RowResolverInfo> dict)
		{
			// Keys that are public properties of rowType get a RowResolver. Any other key, such as
			// a field, falls back to a same-name MapFrom.
			foreach (string propertyName in dict.Keys)
			{
				if (rowType.GetProperty(propertyName) != null)
				{
					Mapper.CreateMap(typeof(ESRow), rowType).ForMember(propertyName, opt => opt.ResolveUsing(new RowResolver(dict[propertyName])));
				}
				else
				{
					Mapper.CreateMap(typeof(ESRow), rowType).ForMember(propertyName, opt => opt.MapFrom(propertyName));
				}
			}
		}

		/// <summary>
		/// Create a Mapping between the auxiliary list for ODBC underlying types and the Expando Object used to convert
		/// each row
		/// </summary>
		/// <param name="recordType"></param>
		public void SQLRecordMapping(Type recordType)
		{
			foreach (MemberInfo propInfo in BuilderHelper.GetProprtiesAndFields(recordType))
			{
				// Each member is looked up by name in the tuple list when the map runs.
				Mapper.CreateMap(typeof(List<SerializableTuple>), recordType).ForMember(propInfo.Name, opt => opt.ResolveUsing(new ODBCRecordResolver(propInfo.Name)));
			}
		}

		/// <summary>
		/// Create a Mapping between the auxiliary instance for ODBC underlying types and the Expando Object used to
		/// convert each row
		/// </summary>
		/// <param name="instance"></param>
		public void InstanceMapping(object instance, Type destinationType, ColumnInfoResolver colInfoResolver = null)
		{
			Type sourceType = instance.GetType();
			foreach (MemberInfo propInfo in BuilderHelper.GetProprtiesAndFields(sourceType))
			{
				var mappingExpression = Mapper.CreateMap(sourceType, destinationType).ForMember(propInfo.Name, opt => opt.MapFrom(propInfo.Name));

				// This is set after the name-based rule in every pass, so a Columns member on the
				// source is always resolved by colInfoResolver.
				if (colInfoResolver != null)
				{
					mappingExpression.ForMember("Columns", opt => opt.ResolveUsing(colInfoResolver));
				}
			}
		}

		#endregion Public Methods

		/// <summary>
		/// The resolver is chosen by the exact element type of the generic source. Any other type,
		/// including a subclass, throws NotSupportedException.
		/// </summary>
		private IFlattenedPropertyIndex GetResolver(Type typeArg)
		{
			if (typeArg == typeof(ESAttribute))
			{
				return new ESAttrResolver();
			}
			else if (typeArg == typeof(ESColumn))
			{
				return new ESColResolver();
			}
			else if (typeArg == typeof(ESDimension))
			{
				return new ESDimResolver();
			}
			else if (typeArg == typeof(ESColumnAttributeDimension))
			{
				return new ESColAttrDimResolver();
			}
			else if (typeArg == typeof(ESRowDimension))
			{
				return new ESRowDimResolver();
			}
			else if (typeArg == typeof(ESColumnAttribute))
			{
				return new ESColumnAttributeResolver();
			}

			throw new NotSupportedException("resolver");
		}
	}
}
