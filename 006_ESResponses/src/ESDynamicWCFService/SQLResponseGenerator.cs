/*
 * Builds XML-serializable response types at runtime for a SQL-backed method. CreateType assembles
 * a type with ErrorInfo and Results properties, getting each property type from
 * GetXmlSerializableType, which returns a type already registered under the same name or builds a
 * new one member by member. A member named Rows becomes an array of a record type whose string
 * properties come from the columns of the first row of the live SQLRowSet. Each newly built type
 * is registered with _mappingServices.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Serialization;
using RenneNia;
using ESDynamicWCFService.Core;
using ESObjects;
using Attribute = System.Attribute;

namespace ESDynamicWCFService;

public class SQLResponseGenerator : ESGenerator
{
    private string _typeNamespace;

    public string TypeNamespace => _typeNamespace; 

    public SQLResponseGenerator(ESResponse esResponse, string methodName) : base(esResponse, methodName)
    {
        // Adding the method name gives each method's record types their own XML namespace.
        _typeNamespace = $"{ServiceContractGenerator.FlattenedNamespace}.{methodName}";
    }

    public override Type CreateType(string typeName)
    {
        DataContractBuilder builder = DataContractBuilder.GetBuilder(typeName);
        builder.SetAttribute(new XmlSerializerFormatAttribute());
        builder.SetAttribute(new XmlTypeAttribute { Namespace = _typeNamespace });

        // ErrorInfo is built from its runtime type without an instance, so it is shared by plain
        // type name.
        Type type = GetXmlSerializableType(Results.ErrorInfo.GetType());
        builder.AddProperty("ErrorInfo", type, prop =>
        {
            prop.CloneAttributes(_responseType.GetProperty(nameof(Results.ErrorInfo)));
        });

        // isUnique gives Results a per-method name, since its Rows columns depend on this
        // instance.
        type = GetXmlSerializableType(_esResponse.Results.GetType(), _esResponse.Results, true);
        builder.AddProperty("Results", type, prop =>
        {
            prop.CloneAttributes(_responseType.GetProperty(nameof(Results)));
        });

        return builder.Build();
    }

    private Type CreateRecordType(List<SerializableTuple> columns)
    {
        Type type;
        var recordName = $"{_methodName}SQLRecord";
        var builder = DataContractBuilder.GetBuilder(recordName, _typeNamespace);

        List<string> columnNames = new();
        // With null or empty columns, the record type is built with no properties.
        if (columns != null)
        {
            foreach (SerializableTuple column in columns)
            {
                if (!string.IsNullOrEmpty(column.Name))
                {
                    string name = TextUtils.CleanName(column.Name);
                    // Unnamed columns are skipped, and when two names clean to the same text only
                    // the first becomes a property.
                    if (columnNames.IndexOf(name) == -1)
                    {
                        builder.AddProperty(name, typeof(string), prop =>
                        {
                            prop.SetAttribute(typeof(XmlElementAttribute));
                        });

                        columnNames.Add(name);
                    }
                }
            }
        }

        type = builder.Build();

        _mappingServices.SQLRecordMapping(type);

        return type;
    }

    public override Type GetXmlSerializableType(Type type, object instance = null, bool isUnique = false, string typeNameToUse = null)
    {
        string typeName = isUnique ? BuilderHelper.GetUniqueName(type.Name, _methodName) : type.Name;

        // A type found under this name is returned at once, without being mapped again.
        if (BaseTypeBuilder.TryGetType(typeName, out Type resultType))
        {
            return resultType;
        }

        var builder = DataContractBuilder.GetBuilder(typeName);

        foreach (MemberInfo memberInfo in BuilderHelper.GetProprtiesAndFields(type))
        {
            if (BuilderHelper.IsList(memberInfo))
            {
                if (memberInfo.Name == "Rows")
                {
                    List<SerializableTuple> columns = new();
                    SQLRowSet srs = instance as SQLRowSet;
                    // Only the first row's columns shape the record; an empty rowset or an
                    // instance that is not an SQLRowSet gives a column-less record.
                    if (srs != null && srs.Rows != null && srs.Rows.Count > 0)
                    {
                        columns = srs.Rows[0];
                    }

                    Type rowType = CreateRecordType(columns);

                    Type arrayType = rowType.MakeArrayType();
                    builder.AddProperty(memberInfo.Name, arrayType, prop =>
                    {
                        prop.SetAttribute(typeof(XmlArrayAttribute));
                        prop.CloneAttributes(memberInfo);
                    });
                }
                else if (memberInfo.Name == "ErrorList")
                    CreateArray(builder, memberInfo);
            }
            else
            {
                // List members named anything other than Rows or ErrorList get no property.
                GenerateProperty(builder, memberInfo, instance);
            }
        }

        resultType = builder.Build();

        // With an instance, the mapping is tied to that object; otherwise it is tied to the source
        // type.
        if (instance != null)
            _mappingServices.InstanceMapping(instance, resultType);
        else
            _mappingServices.Mapping(type, resultType);

        return resultType;
    }
}
