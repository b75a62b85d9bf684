/*
 * Builds a response type by copying each public property of the response object's runtime type
 * onto a new data contract builder, with that property's attributes cloned. Only Results is
 * retyped, to the runtime type of the object it holds. The XML-serializable path is not supported
 * here.
 */
using ESObjects;
using System;

namespace ESDynamicWCFService
{
    public class DefaultResponseGenerator : ESGenerator
    {
        public DefaultResponseGenerator(ESResponse esResponse, string methodName)
            : base(esResponse, methodName)
        {
        }

        public override Type CreateType(string typeName)
        {
            // create type builder for the response
            var typeBuilder = ESDynamicWCFService.Core.DataContractBuilder.GetBuilder(typeName);

            // for defaults, we rely heavily upon the definitions
            var properties = _responseType.GetProperties();
            foreach (var propInfo in properties)
            {
                var propType = propInfo.PropertyType;
                // Example: if the declared Results type is a base class but the instance holds a
                // derived object, the generated property takes the derived type.
                if (propInfo.Name == "Results")
                {
                    propType = _resultType;
                }

                typeBuilder.AddProperty(propInfo.Name, propType, prop =>
                {
                    prop.CloneAttributes(propInfo);
                });
            }
            return typeBuilder.Build();
        }

        public override Type GetXmlSerializableType(Type type, object instance = null, bool isUnique = false, string typeNameToUse = null)
        {
            // So CreateArray and the ESBase branch of GenerateProperty throw when called through
            // this generator.
            throw new NotSupportedException();
        }
    }
}
