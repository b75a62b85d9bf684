/*
 * Builds AutoMapper destination values from an ESView. ColumnInfoResolver creates an instance of
 * DestinationType and, for each PropertyMap entry, fills the matching property with a new object.
 * It sets that object's Source, Name, ID, DimName, SourceDataType, DataType and Attributes
 * properties by reflection, from whatever the entry's ${...} path resolves to: an attribute, a
 * dimension member, a column or a formula. A data type comes from the view definition's mappings
 * when they are enabled and one matches the property name, and otherwise from the source object.
 * The flatten resolvers pick one element of a list, either by a position or, for column
 * attributes, by a name set on the resolver before it resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using RenneNia;
using ESObjects;
using System.Text.RegularExpressions;

namespace ESDynamicWCFService.Core.Mapping
{    
    /// <summary>
    /// Each destination property is filled by reflection, so the destination and column types only
    /// need properties with the expected names. Any of those properties may be absent, and absent
    /// ones are skipped silently.
    /// </summary>
    public class ColumnInfoResolver : ValueResolver<ESView, object>
    {
        /// <summary>
        /// Keyed by destination property name. Item1 is a text holding a ${path} expression, and
        /// Item2 says which kind of source object the path leads to. The Formula kind ignores
        /// Item1.
        /// </summary>
        public Dictionary<String, Tuple<String, ObjectSourceType>> PropertyMap;
        /// <summary>
        /// Must be set before resolving and must have a parameterless constructor, because it is
        /// instantiated even for a null source.
        /// </summary>
        public Type DestinationType { get; set; }
        /// <summary>
        /// Optional. When it is set with EnableMappings on and Mappings present, a mapping whose
        /// ColumnName equals the destination property name overrides the derived DataType.
        /// </summary>
        public ESViewDefn ViewDefn { get; set; }

        public ColumnInfoResolver()
        {
            PropertyMap = new Dictionary<String, Tuple<String, ObjectSourceType>>();
        }

        /// <summary>
        /// Walks PropertyMap in dictionary order. For each entry it builds a fresh column object,
        /// fills it according to the source kind, and assigns it to the destination property of the
        /// same name. Entries without a usable path are left at their default value.
        /// </summary>
        protected override object ResolveCore(ESView source)
        {
            // The destination is created before the null check, so a null view yields an empty
            // instance rather than null.
            object destination = Activator.CreateInstance(DestinationType);

            if (source == null)
                return destination;

            foreach (KeyValuePair<String, Tuple<String, ObjectSourceType>> pair in PropertyMap)
            {
                var propertyName = pair.Key;
                var propInfo = DestinationType.GetProperty(propertyName);

                if (propInfo == null)
                    continue;

                // The property's type needs a parameterless constructor. Each entry gets its own
                // new object, so no state is shared between columns.
                var propObject = Activator.CreateInstance(propInfo.PropertyType);

                // The empty catch means any exception in resolving stops the filling part-way. The
                // half-filled object is still assigned at the end of the loop.
                try
                {
                    object targetObj = null;
                    string dbg = "";
                    string valuePath = "";
                    ESBase rootObj;

                    // The source kind decides both whether a path is required and which branch of
                    // the switch below fills the object.
                    var sourceType = pair.Value.Item2;

                    if (sourceType != ObjectSourceType.Formula)
                    {
                        // The lazy group captures the text inside the first ${...} only. For
                        // example, "x ${.a.b} y" gives ".a.b".
                        var regex = new Regex(@"\$\{(.*?)\}", RegexOptions.IgnoreCase);
                        var match = regex.Match(pair.Value.Item1);

                        // A continue here skips the assignment below, so the destination property
                        // keeps its default value instead of receiving a blank column object.
                        if (match == null || !match.Success)
                        {  
                            continue;
                        }
                        valuePath = match.Result("$1");
                        if (String.IsNullOrEmpty(valuePath))
                            continue;
                    }


                    // A leading dot makes the path relative to the view's RowTemplate. For
                    // example, ".a.b" becomes "a.b" looked up on source.RowTemplate, while "a.b"
                    // is looked up on the view itself. Formula entries keep an empty path and fall
                    // to the view.
                    if (!String.IsNullOrEmpty(valuePath) && valuePath.StartsWith("."))
                    {
                        valuePath = valuePath.TrimStart('.');
                        rootObj = source.RowTemplate;
                    }
                    else
                    {
                        rootObj = source;
                    }

                    switch (sourceType)
                    {
                        // Attribute: copies the attribute's data type, and its name into both Name
                        // and ID. DataType comes from a matching mapping, or else is Text,
                        // switched to Numeric when the attribute is a Measure.
                        case ObjectSourceType.Attribute:

                    var srcProp = propObject.GetType().GetProperty("Source");
                    if (srcProp != null)
                    {
                        srcProp.SetValue(propObject, "Attribute", null);
                    }

                    // targetObj is filled from rootObj and valuePath, and is only used when it
                    // turns out to be an ESAttribute.
                    MiscUtils.GetPropertyValue(rootObj, valuePath, ref dbg, ref targetObj);

                    if (targetObj != null && targetObj is ESAttribute)
                    {
                        ESAttribute attrObj = targetObj as ESAttribute;

                        srcProp = propObject.GetType().GetProperty("SourceDataType");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, attrObj.DataType, null);

                        srcProp = propObject.GetType().GetProperty("Name");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, attrObj.Name, null);

                        srcProp = propObject.GetType().GetProperty("ID");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, attrObj.Name, null);

                        srcProp = propObject.GetType().GetProperty("DataType");
                        if (srcProp != null)
                        {
                            bool setDataType = false;
                            // The mapping is matched by the destination property name, not by the
                            // attribute name.
                            if (ViewDefn != null && ViewDefn.EnableMappings && ViewDefn.Mappings != null)
                            {
                                var mapping = ViewDefn.Mappings.FirstOrDefault(x => x.ColumnName == propertyName);
                                if (mapping != null)
                                {
                                    srcProp.SetValue(propObject, mapping.FormattedTypeGet(), null);
                                    setDataType = true;
                                }
                            }
                            
                            if (!setDataType)
                            {
                                var dataType = FormattedType.Text;
                                if (attrObj.DataType == ESAttributeType.Measure)
                                    dataType = FormattedType.Numeric;

                                srcProp.SetValue(propObject, dataType, null);
                            }

                        }



                        // Get containing dimension
                        int lastDotIndex = valuePath.LastIndexOf('.');
                        // Dropping the last segment addresses the attribute's owner. For example,
                        // "d.attrs.x" becomes "d.attrs" and is looked up on RowTemplate, even when
                        // the attribute path was resolved on the view itself. A path without a dot
                        // leaves DimName unset.
                        if(lastDotIndex != -1)
                        {
                            valuePath = valuePath.Substring(0, lastDotIndex);
                            MiscUtils.GetPropertyValue(source.RowTemplate, valuePath, ref dbg, ref targetObj);
                            
                            if (targetObj != null && targetObj is ESDimension)
                            {
                                srcProp = propObject.GetType().GetProperty("DimName");
                                if (srcProp != null)
                                {
                                    srcProp.SetValue(propObject, (targetObj as ESDimension).DimName, null);
                                 }
                            }
                        }
                    }
                            break;
                        
                        // Member: marks the source, blanks Name, and copies DimName and DataType
                        // from the ESDimension the path leads to. The same DataType goes into
                        // SourceDataType and DataType, with no mapping override.
                        case ObjectSourceType.Member:

                    srcProp = propObject.GetType().GetProperty("Source");
                    if (srcProp != null)
                    {
                        srcProp.SetValue(propObject, "Member", null);
                    }

                    srcProp = propObject.GetType().GetProperty("Name");
                    if (srcProp != null)
                    {
                        srcProp.SetValue(propObject, "", null);
                    }

                    srcProp = propObject.GetType().GetProperty("Name");
                    if (srcProp != null)
                    {
                        srcProp.SetValue(propObject, "", null);
                    }
                    
                    MiscUtils.GetPropertyValue(rootObj, valuePath, ref dbg, ref targetObj);
                    if (targetObj != null && targetObj is ESDimension)
                    {
                        srcProp = propObject.GetType().GetProperty("DimName");
                        if (srcProp != null)
                        {
                            srcProp.SetValue(propObject, (targetObj as ESDimension).DimName, null);
                        }

                        srcProp = propObject.GetType().GetProperty("SourceDataType");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, (targetObj as ESDimension).DataType, null);

                        srcProp = propObject.GetType().GetProperty("DataType");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, (targetObj as ESDimension).DataType, null);
                    }
                            break;
                        
                        // Value: copies data types, Name, ID and per-column attributes from the
                        // ESColumn the path leads to. A matching mapping replaces only DataType,
                        // leaving SourceDataType as the column's own.
                        case ObjectSourceType.Value:

                    srcProp = propObject.GetType().GetProperty("Source");
                    if (srcProp != null)
                    {
                        srcProp.SetValue(propObject, "Value", null);
                    }

                    MiscUtils.GetPropertyValue(rootObj, valuePath, ref dbg, ref targetObj);
                    if (targetObj != null && targetObj is ESColumn)
                    {
                        var colObj = targetObj as ESColumn;

                        srcProp = propObject.GetType().GetProperty("SourceDataType");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, colObj.SourceDataType, null);

                        srcProp = propObject.GetType().GetProperty("DataType");
                        if (srcProp != null)
                        {
                            bool setDataType = false;
                            if (ViewDefn != null && ViewDefn.EnableMappings && ViewDefn.Mappings != null)
                            {
                                var mapping = ViewDefn.Mappings.FirstOrDefault(x => x.ColumnName == propertyName);
                                if (mapping != null)
                                {
                                    srcProp.SetValue(propObject, mapping.FormattedTypeGet(), null);
                                    setDataType = true;
                                }
                            }

                            if (!setDataType)
                            {
                                srcProp.SetValue(propObject, colObj.DataType, null);
                            }
                        }

                        // Basic column attributes
                        srcProp = propObject.GetType().GetProperty("Name");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, colObj.Name, null);

                        srcProp = propObject.GetType().GetProperty("ID");
                        if (srcProp != null)
                            srcProp.SetValue(propObject, colObj.ID, null);

                        // The attributes object has one property per attribute kind. Each one is
                        // filled from the view's ColumnAttributes list by name, because the path
                        // gives no route to them.
                        srcProp = propObject.GetType().GetProperty("Attributes");
                        if (srcProp != null)
                        {
                            var attrsObj = Activator.CreateInstance(srcProp.PropertyType);

                            foreach (var propInfoAttr in srcProp.PropertyType.GetProperties())
                            {
                                // We don't have the valuePath for column attributes
                                // therefore, we need to loop by columnattribute names to locate
                                // the column attributes for destination column property.
                                ESColumnAttribute colAttrObj = null;
                                if (source.ColumnAttributes != null)
                                {
                                    // The expected column name is the cleaned column ID followed
                                    // by the attribute property's name, compared
                                    // case-insensitively. For example, if CleanName returns "Col1"
                                    // and the property is "Color", the match is a ColumnName of
                                    // "col1color" in any case.
                                    string destAttrColName = TextUtils.CleanName(colObj.ID) + propInfoAttr.Name;
                                    colAttrObj = source.ColumnAttributes.FirstOrDefault(x => !string.IsNullOrEmpty(x.ColumnName) && x.ColumnName.ToLower() == destAttrColName.ToLower());
                                    if (colAttrObj != null)
                                    {
                                        // The matched attribute is converted with AutoMapper's
                                        // configured map to the property's type. Attribute
                                        // properties with no match stay at their defaults.
                                        var mappedAttrObj = Mapper.Map(colAttrObj, typeof(ESColumnAttribute), propInfoAttr.PropertyType);
                                        propInfoAttr.SetValue(attrsObj, mappedAttrObj, null);
                                    }
                                }
                            }
                            srcProp.SetValue(propObject, attrsObj, null);
                        }

                    }

                    // This sits outside the column check, so every Value entry gets RowSet.ColDims
                    // as DimName, even when the path did not lead to a column. A null RowSet
                    // throws here and falls into the empty catch.
                    srcProp = propObject.GetType().GetProperty("DimName");
                    if (srcProp != null)
                    {
                        srcProp.SetValue(propObject, source.RowSet.ColDims, null);
                    }
                            break;

                        // Formula: has no path, so every field is fixed. The Source is "Formula",
                        // data types are 0 unless a mapping sets DataType, and DimName, Name and
                        // ID are empty strings.
                        case ObjectSourceType.Formula:
                                    srcProp = propObject.GetType().GetProperty("Source");
                                    if (srcProp != null)
                                    {
                                        srcProp.SetValue(propObject, "Formula", null);
                                    }

                                    srcProp = propObject.GetType().GetProperty("SourceDataType");
                                    if (srcProp != null)
                                        srcProp.SetValue(propObject, 0, null);

                                    srcProp = propObject.GetType().GetProperty("DataType");
                                    if (srcProp != null)
                                    {
                                        bool setDataType = false;
                                        if (ViewDefn != null && ViewDefn.EnableMappings && ViewDefn.Mappings != null)
                                        {
                                            var mapping = ViewDefn.Mappings.FirstOrDefault(x => x.ColumnName == propertyName);
                                            if (mapping != null)
                                            {
                                                srcProp.SetValue(propObject, mapping.FormattedTypeGet(), null);
                                                setDataType = true;
                                            }
                                        }

                                        if (!setDataType)
                                        {
                                            srcProp.SetValue(propObject, 0, null);
                                        }
                                    }

                                    srcProp = propObject.GetType().GetProperty("DimName");
                                    if (srcProp != null)
                                    {
                                        srcProp.SetValue(propObject, "", null);
                                    }

                                    srcProp = propObject.GetType().GetProperty("Name");
                                    if (srcProp != null)
                                        srcProp.SetValue(propObject, "", null);

                                    srcProp = propObject.GetType().GetProperty("ID");
                                    if (srcProp != null)
                                        srcProp.SetValue(propObject, "", null);
                                    break;
                    }
                }
                catch { }


                // This runs even after an exception in the try block, so the destination always
                // receives whatever was filled for a resolvable property.
                propInfo.SetValue(destination, propObject, null);
            }

            return destination;
        }
    }

    #region Flatten Resolvers

    /// <summary>
    /// Resolves one element of a list. Configuration sets either a position (SetPropertyIndex) or,
    /// for column attributes, a column name (SetPropertyName) before ResolveCore runs. The index
    /// defaults to 0 and the name to empty.
    /// </summary>
    abstract class FlattenResolver<T> : ValueResolver<List<T>, object>, IFlattenedPropertyIndex
    {
        protected int _indexOf;
        public void SetPropertyIndex(int indexOf)
        {
            _indexOf = indexOf;
        }

        public void SetPropertyName(string propertyName)
        {
            _propertyName = propertyName;
        }

        protected string _propertyName = "";
        /// <summary>
        /// The index and name are resolver fields, so one instance resolves the same element for
        /// every source list it is given.
        /// </summary>
        protected override object ResolveCore(List<T> source)
        {
            // The name lookup applies only when T is ESColumnAttribute and a name was set. When no
            // attribute matches, it returns null without falling back to the index.
            if (typeof(T) == typeof(ESColumnAttribute) && !string.IsNullOrEmpty(_propertyName))
            {
                return source.Cast<ESColumnAttribute>().ToList().FirstOrDefault(x => x.ColumnName.ToLower() == _propertyName.ToLower());
            }
        
            // An index past the end yields null instead of throwing. For example, _indexOf 3 on a
            // two-element list gives null.
            if (_indexOf >= source.Count)
                return null;
            return source[_indexOf];
        }
    }

    /// <summary>
    /// These subclasses only fix T, so each list element type gets its own resolver type for
    /// AutoMapper configuration.
    /// </summary>
    class ESDimResolver : FlattenResolver<ESDimension>
    {
    }
    class ESColAttrDimResolver : FlattenResolver<ESColumnAttributeDimension>
    {
    }

    class ESColResolver : FlattenResolver<ESColumn>
    { }

    class ESAttrResolver : FlattenResolver<ESAttribute>
    { }

    class ESRowDimResolver : FlattenResolver<ESRowDimension>
    { }

    class ESColumnAttributeResolver : FlattenResolver<ESColumnAttribute>
    {
    }
    #endregion
}
