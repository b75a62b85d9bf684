/*
 * Base for generators that turn a response object into a dynamically built type. The constructor
 * records the response's runtime type and the runtime type of its Results value, and subclasses
 * build from those in CreateType. CreateArray and GenerateProperty each add one member to a
 * DataContractBuilder. Both call back into the subclass's GetXmlSerializableType for nested types,
 * so they depend on a subclass that implements it.
 */
using RenneNia;
using ESDynamicWCFService.Core;
using ESDynamicWCFService.Core.Mapping;
using ESObjects;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ESDynamicWCFService
{
    public abstract class ESGenerator
    {
        protected ESResponse _esResponse;
        protected Type _responseType;
        protected Type _resultType;
        protected MappingServices _mappingServices;
        protected string _methodName;

        public ESGenerator(ESResponse esResponse, string methodName)
        {
            // A null response or null Results is replaced with empty objects so the GetType calls
            // below cannot fail; Results then returns this replacement.
            if (esResponse == null)
            {
                esResponse = new ESResponse();
            }
            if (esResponse.Results == null)
            {
                esResponse.Results = new ESBase();
            }

            _methodName = methodName;
            _esResponse = esResponse;
            _responseType = esResponse.GetType();
            _resultType = esResponse.Results.GetType();
            _mappingServices = new MappingServices();
        }

        public ESResponse Results
        {
            get { return _esResponse; }
        }

        public virtual void SetMapping(Type destinationType)
        {
            _mappingServices.Mapping(_responseType, destinationType);
        }

        public virtual string GetName()
        {
            // Example: method name "Fetch" gives "FetchResponse", and GetFullName gives the
            // flattened namespace, a dot, then "FetchResponse".
            return string.Format("{0}Response", _methodName);
        }

        public virtual string GetFullName()
        {
            return string.Format("{0}.{1}" + "Response", ServiceContractGenerator.FlattenedNamespace, _methodName);
        }

        public virtual void CreateArray(DataContractBuilder typeBuilder, MemberInfo memberInfo, object instance = null)
        {
            // Get the memberInfo type
            Type memberInfoType = memberInfo.GetMemberType();

            // Get type of the List
            Type nestedType = memberInfoType.GetGenericArguments().First();

            // Get the target type
            Type targetType;
            if (!BaseTypeBuilder.TryGetType(nestedType.Name, out targetType))
            {
                targetType = GetXmlSerializableType(nestedType, instance);
            }

            // Get the array of the target type
            Type targetNestedType = targetType.MakeArrayType();

            // Add property for the property builder
            typeBuilder.AddProperty(memberInfo.Name, targetNestedType, prop =>
            {
                prop.SetAttribute(typeof(XmlArrayAttribute));
                prop.CloneAttributes(memberInfo);
            });
        }

        public virtual void GenerateProperty(DataContractBuilder typeBuilder, MemberInfo memberInfo, object instance = null)
        {

            var esObjectType = memberInfo.GetMemberType();

            // A member named Value typed object, or any Nullable<T>, becomes a string attribute,
            // so int? is written as text. A subclass of ESBase becomes a nested element, and
            // anything else keeps its type as an attribute. A member typed exactly ESBase is not a
            // subclass of itself and takes the attribute path.
            bool isObject = memberInfo.Name == "Value" && esObjectType == typeof(object);
            bool isEsObject = esObjectType.IsSubclassOf(typeof(ESBase));
            bool isNullable = esObjectType.IsGenericType && (esObjectType.GetGenericTypeDefinition() == typeof(System.Nullable<>));

            Type propType;
            Type attributeType;
            if (isEsObject)
            {
                // get value to know what we're dealing with
                var esObj = instance.GetValue(memberInfo);

                // get the xml core type of the object
                propType = GetXmlSerializableType(esObjectType, esObj, true);
                attributeType = typeof(XmlElementAttribute);
            }
            else
            {
                propType = isObject || isNullable ? typeof(string) : esObjectType;
                attributeType = typeof(XmlAttributeAttribute);
            }

            // Add property for the property builder
            typeBuilder.AddProperty(memberInfo.Name, propType, prop =>
            {
                // The cloned attributes are applied before the XML attribute here, the reverse of
                // the order in CreateArray.
                prop.CloneAttributes(memberInfo)
                    .SetAttribute(attributeType);
            });
        }

        public abstract Type CreateType(string typeName);

        public abstract Type GetXmlSerializableType(Type type, object instance = null, bool isUnique = false, string typeNameToUse = null);
    }
}
