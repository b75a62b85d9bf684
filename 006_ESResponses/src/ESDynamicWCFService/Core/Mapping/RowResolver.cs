/*
 * Computes the value of one destination property of an ESRow while AutoMapper maps it.
 * RowResolverInfo holds the settings for a property, and RowResolver reads a value in one of three
 * ways. It can evaluate an ESMapping formula whose ${...} references are filled from the row, from
 * its parent or from values already computed for the same row. It can also pick a row dimension by
 * position or name, or a column by position or ID. Formula results are shared through the static
 * ResolvedValues cache, which is emptied when a row with a different hash code arrives, so all
 * properties of one row are resolved before the next row starts.
 */
using AutoMapper;
using RenneNia;
using ESObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ESWebService;
using ESWebService.Utils;
using MiscUtils = RenneNia.MiscUtils;

namespace ESDynamicWCFService.Core.Mapping
{
	/// <summary>
	/// Settings for one destination property. The PropertyMap key names the source collection
	/// ("RowDimensions" or "Columns"), and its value is either a position or a name or ID.
	/// </summary>
	public class RowResolverInfo
	{
		public KeyValuePair<string, object> PropertyMap { get; private set; }
		public string FromProperty { get; set; }
		public bool MapFromAttribute { get; private set; }
		public bool UseCustomMapping { get; private set; }
		public bool IsFormulaParsed { get; set; }
		public bool IsPositional { get; set; }
		public ESMapping ESMapping { get; set; }
		public ESViewDefn ESViewDefn { get; set; }
		public List<ColumnReferenceInfo> ColumnsReferences { get; set; }
		/// <summary>
		/// Static, so every instance shares it. Constructing any RowResolverInfo replaces this
		/// dictionary and resets CurrentRowHash to -1, which discards the values cached for all
		/// instances.
		/// </summary>
		public static Dictionary<string, object> ResolvedValues { get; set; }
		/// <summary>
		/// Hash code of the row whose values ResolvedValues currently holds; -1 means no row yet.
		/// </summary>
		public static int CurrentRowHash { get; set; }
		public TM1DataType TM1DataType { get; set; }

		public RowResolverInfo(KeyValuePair<string, object> propertyMap, string fromProperty)
		{
			this.PropertyMap = propertyMap;
			this.FromProperty = fromProperty;
			// This overload always reads the matching attribute of the dimension or column, not
			// one of its properties.
			this.MapFromAttribute = true;
			this.UseCustomMapping = false;
			this.IsFormulaParsed = false;

			ResolvedValues = new Dictionary<string, object>();
			CurrentRowHash = -1;
		}

		public RowResolverInfo(KeyValuePair<string, object> propertyMap, string fromProperty, bool mapFromAttribute, bool isPositional = false, ESMapping esMapping = null, ESViewDefn esViewDefn = null)
		{
			this.PropertyMap = propertyMap;
			this.FromProperty = fromProperty;
			this.MapFromAttribute = mapFromAttribute;
			this.ESMapping = esMapping;
			this.IsFormulaParsed = false;
			this.IsPositional = isPositional;
			this.ESViewDefn = esViewDefn;

			ResolvedValues = new Dictionary<string, object>();
			CurrentRowHash = -1;

			// The list exists only when both a mapping and a view are given, which are the same
			// conditions under which ResolveCore's formula branch reads its Count.
			if (esMapping != null && esViewDefn != null)
			{
				this.ColumnsReferences = new List<ColumnReferenceInfo>();
			}
		}
	}

	public class RowResolver : ValueResolver<ESRow, object>
	{
		public KeyValuePair<string, int> KeyValue { get; private set; }

		public RowResolverInfo RowResolverInfo { get; private set; }

		public RowResolver(RowResolverInfo rowResolverInfo)
		{
			this.RowResolverInfo = rowResolverInfo;
		}

		protected override object ResolveCore(ESRow source)
		{
			// Formula branch. It needs a mapping, a view definition and that view's list of
			// mappings.
			if (this.RowResolverInfo.ESMapping != null && this.RowResolverInfo.ESViewDefn != null && this.RowResolverInfo.ESViewDefn.Mappings != null)
			{
				// When the first row dimension has an empty ID, a default value for the column
				// type is returned instead of evaluating the formula. For example, an
				// OutputFormatType of "numeric" gives 0.0, and any type not listed gives an empty
				// string.
				if (source.RowDimensions != null && source.RowDimensions.Count > 0 && String.IsNullOrEmpty(source.RowDimensions[0].ID))
				{
					string colType = "";

					if (!string.IsNullOrEmpty(this.RowResolverInfo.ESMapping.OutputFormatType))
					{
						colType = this.RowResolverInfo.ESMapping.OutputFormatType;
					}
					else
					{
						colType = this.RowResolverInfo.ESMapping.DataType;
					}

					switch (colType)
					{
						case "date":
						case "datetime":
						case "datecustom":
							return new DateTime();
						case "bool":
						case "boolean":
						case "boolcustom":
							return false;
						case "numeric":
							return (double)0;
						default:
							return "";
					}
				}

				// When a different row arrives, the shared cache is emptied, so references to
				// other computed columns only see values from the current row.
				int currHash = source.GetHashCode();
				if (currHash != RowResolverInfo.CurrentRowHash)
				{
					RowResolverInfo.ResolvedValues.Clear();
					RowResolverInfo.CurrentRowHash = currHash;
				}

				string formula = this.RowResolverInfo.ESMapping.Formula;
				object val = null;

				// References parsed on an earlier row are reused, so the regex scan below runs
				// only while the list is still empty.
				if (this.RowResolverInfo.ColumnsReferences.Count > 0)
				{
					foreach (ColumnReferenceInfo cRef in this.RowResolverInfo.ColumnsReferences)
					{
						// A source reference reads from the row when ResolveFromRow is set,
						// otherwise from its parent. Any other reference reads another column's
						// cached result.
						if (cRef.GetFromOriginalSource)
						{
							if (cRef.ResolveFromRow)
							{
								val = MiscUtils.GetPropertyValue(source, cRef.FixedPath);
							}
							else
							{
								val = MiscUtils.GetPropertyValue(source.RefParent, cRef.FixedPath);
							}
						}
						else
						{
							if (RowResolverInfo.ResolvedValues.ContainsKey(cRef.FixedPath))
							{
								val = RowResolverInfo.ResolvedValues[cRef.FixedPath];
							}
						}

						if (val != null)
						{
							// Commas and apostrophes are escaped before substitution so a value
							// cannot split function arguments or quoted text; for example "1,5"
							// becomes "1%2C5". They are restored before formatting.
							string repVal = val.ToString().Replace(",", "%2C").Replace("'", "%27");
							formula = formula.Replace(cRef.OriginalReferenceString, repVal);
						}
					}
				}
				else
				{
					// The lazy match takes each ${...} token on its own, so "${A}+${B}" gives two
					// matches rather than one spanning both.
					Regex regex = new Regex(@"(\${.*?\})", RegexOptions.IgnoreCase);
					foreach (Match m in regex.Matches(this.RowResolverInfo.ESMapping.Formula))
					{
						string originalColName = m.Result("$1");
						string cleanColName = originalColName.Trim('$', '{', '}');
						string fixedPath = "";

						ColumnReferenceInfo colRefInfo = new ColumnReferenceInfo();
						colRefInfo.OriginalReferenceString = originalColName;

						bool getFromOriginalSource = true;
						var referencedMap = this.RowResolverInfo.ESViewDefn.Mappings.FirstOrDefault(x => x.ColumnName == cleanColName);
						// A token that names a different column of the view takes that column's
						// computed result. A token naming this same mapping, or an unknown name,
						// is read from the source objects.
						if (referencedMap != null && referencedMap.GetHashCode() != this.RowResolverInfo.ESMapping.GetHashCode())
						{
							getFromOriginalSource = false;
						}

						colRefInfo.GetFromOriginalSource = getFromOriginalSource;

						if (colRefInfo.GetFromOriginalSource)
						{
							object colRef = null;
							// A leading dot, as in ${.Name}, resolves against the row itself;
							// without it, the token resolves against the row's parent.
							if (cleanColName.StartsWith("."))
							{
								colRefInfo.ResolveFromRow = true;

								cleanColName = cleanColName.TrimStart(new char[] { '.' });
								val = MiscUtils.GetPropertyValue(source, cleanColName, ref fixedPath, ref colRef);
							}
							else
							{
								colRefInfo.ResolveFromRow = false;

								val = MiscUtils.GetPropertyValue(source.RefParent, cleanColName, ref fixedPath, ref colRef);
							}

							// The type of the referenced object decides whether the formula is
							// evaluated as numeric or string: ESColumn uses its SourceDataType and
							// ESAttribute uses its DataType.
							if (colRef != null)
							{
								if (colRef is ESColumn)
								{
									if (((ESColumn)colRef).SourceDataType == ESDataType.Number)
									{
										this.RowResolverInfo.TM1DataType = TM1DataType.Numeric;
									}
									else
									{
										this.RowResolverInfo.TM1DataType = TM1DataType.String;
									}
								}
								else if (colRef is ESAttribute)
								{
									if (((ESAttribute)colRef).DataType == ESAttributeType.Numeric)
									{
										this.RowResolverInfo.TM1DataType = TM1DataType.Numeric;
									}
									else
									{
										this.RowResolverInfo.TM1DataType = TM1DataType.String;
									}
								}
							}
							
							colRefInfo.FixedPath = fixedPath;
						}
						else
						{
							colRefInfo.FixedPath = cleanColName;

							if (RowResolverInfo.ResolvedValues.ContainsKey(cleanColName))
							{
								val = RowResolverInfo.ResolvedValues[cleanColName];
							}
						}

						// Each reference is stored once per fixed path, so a repeated token is not
						// stored twice.
						if (!this.RowResolverInfo.ColumnsReferences.Exists(x => x.FixedPath == colRefInfo.FixedPath))
						{
							this.RowResolverInfo.ColumnsReferences.Add(colRefInfo);
						}

						if (val != null)
						{
							string repVal = val.ToString().Replace(",", "%2C").Replace("'", "%27");
							formula = formula.Replace(originalColName, repVal);
						}
					}

					// When no typed reference sets the type, string evaluation is used.
					if (this.RowResolverInfo.TM1DataType == TM1DataType.Default)
					{
						this.RowResolverInfo.TM1DataType = TM1DataType.String;
					}
				}

				bool isValueValid = true;
				// An empty formula, or one still holding a ${...} token because a reference had no
				// value, counts as unresolved and becomes null.
				if (string.IsNullOrEmpty(formula) || formula.Contains("${") && formula.Contains("}"))
				{
					isValueValid = false;
					formula = null;
				}

				// Formatting runs only when the mapping has a DataType. Otherwise the substituted
				// formula text, or null, is returned unchanged.
				if (!String.IsNullOrEmpty(this.RowResolverInfo.ESMapping.DataType) & isValueValid && !string.IsNullOrEmpty(formula))
				{
					string scriptDatatype = "string";
					if (this.RowResolverInfo.TM1DataType == TM1DataType.Numeric)
					{
						scriptDatatype = "numeric";
					}

					// Parentheses mark a function call. It is evaluated by SQLScalarFunctions,
					// which is given the ESWeb two levels up the parent chain when the row belongs
					// to an ESView under an ESWeb.
					if (formula.Contains("(") && formula.Contains(")"))
					{
						ESWeb esWeb = null;
						if (source.RefParent != null && source.RefParent.GetType() == typeof(ESView))
						{
							ESView esView = (ESView)source.RefParent;
							if (esView.RefParent != null && esView.RefParent.GetType() == typeof(ESWeb))
							{
								esWeb = (ESWeb)esView.RefParent;
							}
						}

						formula = SQLScalarFunctions.EvaluateColumn(formula, null, esWeb, this.RowResolverInfo.ESMapping.Formula).ToString();
					}

					formula = formula.Replace("%2C", ",").Replace("%27", "'");
					object ret = MappingUtils.GetFormattedValue(formula, this.RowResolverInfo.ESMapping.DataType, scriptDatatype,
						this.RowResolverInfo.ESMapping.OutputFormat, this.RowResolverInfo.ESMapping.OutputFormatType,
						this.RowResolverInfo.ESMapping.WritebackFormat, this.RowResolverInfo.ESMapping.WritebackFormatType, this.RowResolverInfo.ESMapping.ColumnName, false);

					// The first non-null result for each column name is cached, so later columns
					// of the same row can reference it.
					if (!RowResolverInfo.ResolvedValues.ContainsKey(this.RowResolverInfo.ESMapping.ColumnName) && ret != null)
					{
						RowResolverInfo.ResolvedValues.Add(this.RowResolverInfo.ESMapping.ColumnName, ret);
					}

					return ret;
				}
				else
				{
					return formula;
				}
			}
			else if (this.RowResolverInfo.PropertyMap.Key == "RowDimensions" && source.RowDimensions != null)
			{
				ESRowDimension rowDimension = null;

				// A positional lookup needs an int map value, and a position past the end returns
				// null. Otherwise the map value is matched against DimName.
				if (this.RowResolverInfo.IsPositional && this.RowResolverInfo.PropertyMap.Value.GetType() == typeof(int))
				{
					int pos = (int)this.RowResolverInfo.PropertyMap.Value;

					if (pos >= source.RowDimensions.Count)
					{
						return null;
					}
					else
					{
						rowDimension = source.RowDimensions[pos];
					}
				}
				else
				{
					if (this.RowResolverInfo.PropertyMap.Value != null)
					{
						rowDimension = source.RowDimensions.FirstOrDefault(x => x.DimName == this.RowResolverInfo.PropertyMap.Value.ToString());
					}
				}

				if (rowDimension == null)
				{
					return null;
				}

				// When MapFromAttribute is false, a property of the dimension is read by name.
				// When it is true, the value of the attribute whose name matches (ignoring case)
				// is returned, or null if there is none.
				if (!this.RowResolverInfo.MapFromAttribute)
				{
					return MiscUtils.GetPropertyValue(rowDimension, this.RowResolverInfo.FromProperty);
				}
				else
				{
					ESAttribute attr = rowDimension.Attributes.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == this.RowResolverInfo.FromProperty.ToLower());

					if (attr == null)
					{
						return null;
					}

					return attr.Value;
				}
			}
			else if (this.RowResolverInfo.PropertyMap.Key == "Columns" && source.Columns != null)
			{
				// Columns follow the same pattern as dimensions, except that a name lookup matches
				// the column ID and property reads use case-insensitive public instance
				// reflection.
				ESColumn column = null;

				if (this.RowResolverInfo.IsPositional && this.RowResolverInfo.PropertyMap.Value.GetType() == typeof(int))
				{
					int pos = (int)this.RowResolverInfo.PropertyMap.Value;

					if (pos >= source.Columns.Count)
					{
						return null;
					}
					else
					{
						column = source.Columns[pos];
					}
				}
				else
				{
					if (this.RowResolverInfo.PropertyMap.Value != null)
					{
						column = source.Columns.FirstOrDefault(x => x.ID == this.RowResolverInfo.PropertyMap.Value.ToString());
					}
				}

				if (column == null)
				{
					return null;
				}

				if (!this.RowResolverInfo.MapFromAttribute)
				{
					var propInfor = column.GetType().GetProperty(this.RowResolverInfo.FromProperty, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.GetProperty);
					if (propInfor == null)
					{
						return null;
					}

					return propInfor.GetValue(column, null);
				}
				else
				{
					ESAttribute attr = column.Attributes.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower() == this.RowResolverInfo.FromProperty.ToLower());
					if (attr == null)
					{
						return null;
					}

					return attr.Value;
				}
			}

			// Reached when no branch applies, for example when the key is neither RowDimensions
			// nor Columns, or when the selected collection is null.
			return null;
		}
	}
}
