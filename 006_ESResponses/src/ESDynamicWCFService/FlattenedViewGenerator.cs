/*
 * Builds a flat response type at run time for one published view. CreateType wraps an ErrorInfo
 * property and a Results type, which GetXmlSerializableType builds from the view's current
 * results. Results holds header properties, title dimensions, optional column attributes, column
 * descriptions and rows. DefineColumns fills two dictionaries keyed by the same cleaned names, so
 * each column description matches one row property. Each nested type is built first and then
 * registered with _mappingServices. NewBuilder prefixes every type name with the method name.
 */
using ESDynamicWCFService.Core;
using ESDynamicWCFService.Core.Mapping;
using ESObjects;
using RenneNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace ESDynamicWCFService
{
    /// <summary>
    /// Builds the response type of a flattened published view: its titles by dimension name, a
    /// description of each column, and rows whose properties are the row dimensions, their
    /// attributes and the cell columns of the view's row template (or the view's mappings, when
    /// they are enabled).
    /// </summary>
    public class FlattenedViewGenerator : ESGenerator
    {
        /// <summary>
        /// Matches a formula that is exactly one "${...}" reference and captures what lies inside.
        /// For example, "${.Columns[2]}" captures ".Columns[2]", while "${a}+${b}" fails because
        /// the captured part cannot contain "}".
        /// </summary>
        private static readonly Regex SingleReference = new Regex(@"^\$\{([^}]*)\}$");

        private readonly ESViewDefn _viewDefn;

        /// <summary>
        /// The base generator receives the view's results and the method name taken from the view
        /// definition.
        /// </summary>
        public FlattenedViewGenerator(ESPublishedView publishedView)
            : base(publishedView.Results, publishedView.ViewDefn.GetMethodName())
        {
            _viewDefn = publishedView.ViewDefn;
        }

        public override Type CreateType(string typeName)
        {
            var builder = DataContractBuilder.GetBuilder(typeName);
            // The attributes are copied from the ErrorInfo property of _responseType, so that type
            // must have a property of that name.
            builder.AddProperty("ErrorInfo", typeof(ESError), prop => prop.CloneAttributes(_responseType.GetProperty("ErrorInfo")));

            // The Results type is shaped by the live results instance, so rebuilding after the
            // view changes can give different members.
            Type resultsType = GetXmlSerializableType(typeof(ESView), _esResponse.Results, true);
            builder.AddProperty("Results", resultsType, prop => prop.CloneAttributes(_responseType.GetProperty("Results")));

            return builder.Build();
        }

        public override Type GetXmlSerializableType(Type type, object instance = null, bool isUnique = false, string typeNameToUse = null)
        {
            // A null instance, or one that is not an ESView, is treated as an empty view, so the
            // type still builds with no title dimensions and no columns.
            ESView view = instance as ESView ?? new ESView();
            // Columns are read from the row template if there is one, else from the first row,
            // else from an empty row that gives no row-dimension or cell columns.
            ESRow template = view.RowTemplate ?? view.RowSet?.Rows?.FirstOrDefault() ?? new ESRow();

            var builder = NewBuilder("Results");
            foreach (string name in new[] { "CubeName", "ViewName", "SandboxName", "SpreadConsolidations" })
            {
                GenerateProperty(builder, typeof(ESView).GetProperty(name), view);
            }

            // TitleDimensions is always added, even when empty, whereas ColumnAttributes is added
            // only when the view has at least one.
            builder.AddProperty("TitleDimensions", TitleDimensionsType(view.TitleDimensions ?? new List<ESDimension>()), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            if (view.ColumnAttributes != null && view.ColumnAttributes.Count > 0)
            {
                builder.AddProperty("ColumnAttributes", ColumnAttributesType(view.ColumnAttributes), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            }

            // DefineColumns fills PropertyMap first; DestinationType is set afterwards because the
            // Columns type is built from PropertyMap's keys.
            var columnInfo = new ColumnInfoResolver { ViewDefn = _viewDefn };
            var rowInfo = new Dictionary<string, RowResolverInfo>();
            DefineColumns(template, columnInfo.PropertyMap, rowInfo);

            columnInfo.DestinationType = ColumnsType(columnInfo.PropertyMap.Keys, view.ColumnAttributes);
            builder.AddProperty("Columns", columnInfo.DestinationType, prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            builder.AddProperty("RowSet", RowSetType(rowInfo), prop => prop.SetAttribute(typeof(XmlElementAttribute)));

            // The type is built before InstanceMapping is called, so the mapping receives the
            // created type.
            Type resultsType = builder.Build();
            _mappingServices.InstanceMapping(view, resultsType, columnInfo);
            return resultsType;
        }

        /// <summary>
        /// Names each column of a row and says where its value and its description come from.
        /// </summary>
        private void DefineColumns(ESRow template, Dictionary<string, Tuple<string, ObjectSourceType>> columns, Dictionary<string, RowResolverInfo> rows)
        {
            // When mappings are enabled and present, they alone define the columns, and the return
            // below skips the template's dimensions and cells.
            if (_viewDefn.EnableMappings && _viewDefn.Mappings != null && _viewDefn.Mappings.Count > 0)
            {
                var ordered = new List<ESMapping>();
                foreach (ESMapping mapping in _viewDefn.Mappings)
                {
                    // Each mapping is passed, together with the whole list, to
                    // OrderMappingsRecurse, which adds to ordered; columns then follow ordered's
                    // sequence.
                    ESMapping.OrderMappingsRecurse(_viewDefn.Mappings, ordered, mapping, false);
                }
                foreach (ESMapping mapping in ordered)
                {
                    string name = TextUtils.CleanName(mapping.ColumnName);
                    // An empty cleaned name, or one already taken, is skipped, so the first
                    // mapping with a given name keeps it.
                    if (!String.IsNullOrEmpty(name) && !rows.ContainsKey(name))
                    {
                        // A null formula is stored as "", and its source kind is worked out by
                        // SourceTypeOf.
                        columns[name] = Tuple.Create(mapping.Formula ?? "", SourceTypeOf(mapping.Formula, template));
                        rows[name] = new RowResolverInfo(new KeyValuePair<string, object>(mapping.ColumnName, null), "", false, false, mapping, _viewDefn);
                    }
                }
                return;
            }

            // Each row dimension becomes a column named by its cleaned dimension name and read
            // from its position. For example, the dimension at index 0 gets the path
            // "${.RowDimensions[0]}".
            for (int i = 0; i < template.RowDimensions.Count; i++)
            {
                ESRowDimension dimension = template.RowDimensions[i];
                string dimName = TextUtils.CleanName(dimension.DimName);
                if (String.IsNullOrEmpty(dimName) || rows.ContainsKey(dimName))
                {
                    continue;
                }
                columns[dimName] = Tuple.Create("${.RowDimensions[" + i + "]}", ObjectSourceType.Member);
                // The row value is the dimension member's ID, found by the dimension's raw name
                // among RowDimensions.
                rows[dimName] = new RowResolverInfo(new KeyValuePair<string, object>("RowDimensions", dimension.DimName), "ID", false);

                var attributes = dimension.Attributes ?? new List<ESAttribute>();
                for (int j = 0; j < attributes.Count; j++)
                {
                    // An attribute column's name joins the dimension name and the cleaned
                    // attribute name, and its path is, for example,
                    // "${.RowDimensions[0].Attributes[1]}".
                    string name = dimName + TextUtils.CleanName(attributes[j].Name);
                    if (!rows.ContainsKey(name))
                    {
                        columns[name] = Tuple.Create("${.RowDimensions[" + i + "].Attributes[" + j + "]}", ObjectSourceType.Attribute);
                        // The true flag marks the value as read from the named attribute instead
                        // of from the member's ID.
                        rows[name] = new RowResolverInfo(new KeyValuePair<string, object>("RowDimensions", dimension.DimName), attributes[j].Name, true);
                    }
                }
            }

            for (int k = 0; k < template.Columns.Count; k++)
            {
                // The cell's ID is used only when Name is null; an empty Name is not replaced.
                string name = TextUtils.CleanName(template.Columns[k].Name ?? template.Columns[k].ID);
                if (!String.IsNullOrEmpty(name) && !rows.ContainsKey(name))
                {
                    columns[name] = Tuple.Create("${.Columns[" + k + "]}", ObjectSourceType.Value);
                    // Cells are found by their index k among Columns and read through their Value
                    // member.
                    rows[name] = new RowResolverInfo(new KeyValuePair<string, object>("Columns", k), "Value", false, true);
                }
            }
        }

        /// <summary>
        /// A mapping that only names one member, attribute or cell takes its description from it;
        /// anything else is a formula.
        /// </summary>
        private ObjectSourceType SourceTypeOf(string formula, ESRow template)
        {
            // A null formula is matched as "", which fails, so it counts as a formula.
            Match match = SingleReference.Match(formula ?? "");
            if (!match.Success)
            {
                return ObjectSourceType.Formula;
            }

            string path = match.Groups[1].Value;
            // A path that starts with "." is resolved against the row template; any other path is
            // resolved against the whole results. For example, ".Columns[3]" reads Columns[3] of
            // the template.
            object root = path.StartsWith(".") ? (object)template : _esResponse.Results;
            string fixedPath = "";
            object target = null;
            // Only target is used afterwards; if it is left null, the checks below fall through to
            // Formula.
            MiscUtils.GetPropertyValue(root, path.TrimStart('.'), ref fixedPath, ref target);

            if (target is ESAttribute)
                return ObjectSourceType.Attribute;
            if (target is ESDimension)
                return ObjectSourceType.Member;
            if (target is ESColumn)
                return ObjectSourceType.Value;
            return ObjectSourceType.Formula;
        }

        private Type TitleDimensionsType(List<ESDimension> titles)
        {
            var builder = NewBuilder("TitleDimensions");
            // Maps each property name to its title's position in the list; the index, the list
            // type and the built type are passed to FlattenedMapping.
            var index = new Dictionary<string, int>();
            for (int i = 0; i < titles.Count; i++)
            {
                string name = TextUtils.CleanName(titles[i].DimName);
                // Titles whose cleaned names repeat are dropped; if two titles both clean to the
                // same name, only the first, with its list index, is kept.
                if (String.IsNullOrEmpty(name) || index.ContainsKey(name))
                {
                    continue;
                }
                index[name] = i;
                // Each title gets its own type, named from the title's property name plus "Title".
                builder.AddProperty(name, DimensionType(titles[i], name), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            }

            // The type is built before it is registered with FlattenedMapping.
            Type type = builder.Build();
            _mappingServices.FlattenedMapping(typeof(List<ESDimension>), index, type);
            return type;
        }

        private Type DimensionType(ESDimension dimension, string name)
        {
            var builder = NewBuilder(name + "Title");
            foreach (string member in new[] { "DimName", "Name", "ID" })
            {
                builder.AddProperty(member, typeof(string), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
            }

            var attributes = dimension.Attributes ?? new List<ESAttribute>();
            // The Attributes property exists only for a title whose dimension has attributes in
            // the current results.
            if (attributes.Count > 0)
            {
                var attributesBuilder = NewBuilder(name + "TitleAttributes");
                var index = new Dictionary<string, int>();
                for (int i = 0; i < attributes.Count; i++)
                {
                    string attributeName = TextUtils.CleanName(attributes[i].Name);
                    if (!String.IsNullOrEmpty(attributeName) && !index.ContainsKey(attributeName))
                    {
                        index[attributeName] = i;
                        // Every attribute property shares one "Attribute" type with Name and
                        // Value, which ValueType reuses across titles.
                        attributesBuilder.AddProperty(attributeName, ValueType("Attribute", "Name", "Value"), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
                    }
                }
                Type attributesType = attributesBuilder.Build();
                _mappingServices.FlattenedMapping(typeof(List<ESAttribute>), index, attributesType);
                builder.AddProperty("Attributes", attributesType, prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            }
            return builder.Build();
        }

        private Type ColumnAttributesType(List<ESColumnAttribute> columnAttributes)
        {
            var builder = NewBuilder("ColumnAttributes");
            var index = new Dictionary<string, int>();
            for (int i = 0; i < columnAttributes.Count; i++)
            {
                ESColumnAttribute columnAttribute = columnAttributes[i];
                string name = TextUtils.CleanName(columnAttribute.ColumnName);
                if (String.IsNullOrEmpty(name) || index.ContainsKey(name))
                {
                    continue;
                }
                index[name] = i;

                // Each column attribute gets its own type with three string XML attributes and a
                // Dimensions type keyed by dimension name.
                var itemBuilder = NewBuilder(name + "ColumnAttribute");
                foreach (string member in new[] { "ColumnName", "Name", "Value" })
                {
                    itemBuilder.AddProperty(member, typeof(string), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
                }

                var dimensionsBuilder = NewBuilder(name + "ColumnAttributeDimensions");
                var dimensionIndex = new Dictionary<string, int>();
                for (int j = 0; j < columnAttribute.Dimensions.Count; j++)
                {
                    string dimName = TextUtils.CleanName(columnAttribute.Dimensions[j].DimName);
                    if (!String.IsNullOrEmpty(dimName) && !dimensionIndex.ContainsKey(dimName))
                    {
                        // Each dimension name maps to its first index in the attribute's
                        // Dimensions list.
                        dimensionIndex[dimName] = j;
                        dimensionsBuilder.AddProperty(dimName, ValueType("ColumnAttributeDimension", "DimName", "ID"), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
                    }
                }
                Type dimensionsType = dimensionsBuilder.Build();
                _mappingServices.FlattenedMapping(typeof(List<ESColumnAttributeDimension>), dimensionIndex, dimensionsType);
                itemBuilder.AddProperty("Dimensions", dimensionsType, prop => prop.SetAttribute(typeof(XmlElementAttribute)));

                // The item type is built only after Dimensions is added, so it includes that
                // property.
                builder.AddProperty(name, itemBuilder.Build(), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            }

            Type type = builder.Build();
            _mappingServices.FlattenedMapping(typeof(List<ESColumnAttribute>), index, type);
            return type;
        }

        /// <summary>
        /// One description per column, filled by ColumnInfoResolver. DataType and SourceDataType
        /// hold whichever enum describes the column's source.
        /// </summary>
        private Type ColumnsType(IEnumerable<string> columnNames, List<ESColumnAttribute> columnAttributes)
        {
            // One ColumnInfo type is shared by every column property; ColumnInfoResolver fills its
            // values.
            var infoBuilder = NewBuilder("ColumnInfo");
            foreach (string member in new[] { "Source", "Name", "ID", "DimName" })
            {
                infoBuilder.AddProperty(member, typeof(string), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
            }
            infoBuilder.AddProperty("SourceDataType", typeof(int), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
            infoBuilder.AddProperty("DataType", typeof(int), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));

            // Property names come from the column attributes' Name values, cleaned, with empty
            // names dropped and repeats collapsed. For example, two attributes named "Color" give
            // one property.
            var attributeNames = (columnAttributes ?? new List<ESColumnAttribute>())
                .Select(x => TextUtils.CleanName(x.Name)).Where(x => !String.IsNullOrEmpty(x)).Distinct().ToList();
            if (attributeNames.Count > 0)
            {
                var attributesBuilder = NewBuilder("ColumnInfoAttributes");
                foreach (string attributeName in attributeNames)
                {
                    attributesBuilder.AddProperty(attributeName, ValueType("ColumnAttributeValue", "ColumnName", "Name", "Value"), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
                }
                infoBuilder.AddProperty("Attributes", attributesBuilder.Build(), prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            }
            Type infoType = infoBuilder.Build();

            var builder = NewBuilder("Columns");
            // Properties follow PropertyMap's key order, which DefineColumns filled in the same
            // steps as the row dictionary.
            foreach (string name in columnNames)
            {
                builder.AddProperty(name, infoType, prop => prop.SetAttribute(typeof(XmlElementAttribute)));
            }
            return builder.Build();
        }

        private Type RowSetType(Dictionary<string, RowResolverInfo> rowInfo)
        {
            // A data contract with ordered members, so a row's JSON lists its columns in the order
            // of the Columns type, which is how ESViewBySql reads them back.
            var rowBuilder = NewBuilder("Row");
            rowBuilder.SetAttribute(new DataContractAttribute());
            int order = 0;
            foreach (KeyValuePair<string, RowResolverInfo> column in rowInfo)
            {
                // Only a row-dimension column without a mapping that reads the member's ID is
                // typed as string. Attribute columns, cell values and mapped columns are typed as
                // object.
                Type columnType = column.Value.ESMapping == null && column.Value.PropertyMap.Key == "RowDimensions" && !column.Value.MapFromAttribute ? typeof(string) : typeof(object);
                // Order counts up from 0 in rowInfo's order. The attribute is created inside the
                // loop, so each property gets its own Order.
                var dataMember = new DataMemberAttribute() { Order = order++ };
                rowBuilder.AddProperty(column.Key, columnType, prop => prop.SetAttribute(dataMember));
            }
            // The row type must exist before RowMapping and before its array type is used for
            // Rows.
            Type rowType = rowBuilder.Build();
            _mappingServices.RowMapping(rowType, rowInfo);

            var builder = NewBuilder("RowSet");
            builder.AddProperty("RowCount", typeof(int), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
            builder.AddProperty("TotalRowCount", typeof(int), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
            builder.AddProperty("ColDims", typeof(string), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
            // Rows is an array of the built row type, serialized as an XML array.
            builder.AddProperty("Rows", rowType.MakeArrayType(), prop => prop.SetAttribute(typeof(XmlArrayAttribute)));
            return builder.Build();
        }

        /// <summary>
        /// A small type of string properties shared by every member of one kind in this response.
        /// </summary>
        private Type ValueType(string name, params string[] members)
        {
            // The lookup name equals the name NewBuilder gives. For example, "Attribute" for
            // method "GetView" is looked up as FlattenedNamespace plus ".GetViewAttribute".
            string typeName = ServiceContractGenerator.FlattenedNamespace + "." + BuilderHelper.GetUniqueName(name, _methodName);
            Type type;
            // A cached type is reused only when its property count matches the requested members.
            // Otherwise a new type is built under the same name and replaces the cached one.
            if (BaseTypeBuilder.TryGetType(typeName, out type) && type.GetProperties().Length == members.Length)
            {
                return type;
            }

            var builder = NewBuilder(name);
            foreach (string member in members)
            {
                builder.AddProperty(member, typeof(string), prop => prop.SetAttribute(typeof(XmlAttributeAttribute)));
            }
            return builder.Build();
        }

        private DataContractBuilder NewBuilder(string name)
        {
            // Prefixing the method name keeps types of the same part name separate for different
            // methods.
            return DataContractBuilder.GetBuilder(BuilderHelper.GetUniqueName(name, _methodName), ServiceContractGenerator.FlattenedNamespace);
        }
    }
}
