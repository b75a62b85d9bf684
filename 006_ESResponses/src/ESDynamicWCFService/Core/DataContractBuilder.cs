/*
 * Builds a public class at run time with a default constructor and one read-write property per
 * AddProperty call, each backed by its own private field. Callers chain GetBuilder, then
 * SetAttribute and AddProperty, then the Build inherited from BaseTypeBuilder, which creates and
 * caches the type. All members and attributes must be added before Build. AddProperty hands an
 * optional callback a DataMemberBuilder, so attributes can be put on that property at the time it
 * is defined.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;


namespace ESDynamicWCFService.Core
{
    /// <summary>
    /// Builds a public class of read-write properties at run time, for responses whose shape is
    /// known only when a published object is loaded.
    /// </summary>
    public class DataContractBuilder : BaseTypeBuilder
    {
        protected DataContractBuilder(String typeName, String typeNamespace)
            : base(typeName, typeNamespace, typeof(object))
        {
            // A public parameterless constructor lets serializers such as XmlSerializer and
            // Activator.CreateInstance create instances of every type built here.
            _typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
        }

        public static DataContractBuilder GetBuilder(String typeName)
        {
            return new DataContractBuilder(typeName, String.Empty);
        }

        public static DataContractBuilder GetBuilder(String typeName, String typeNamespace)
        {
            return new DataContractBuilder(typeName, typeNamespace);
        }

        public DataContractBuilder SetAttribute(Attribute attribute)
        {
            _typeBuilder.SetCustomAttribute(BuilderHelper.GetAttributeConstructor(attribute));
            return this;
        }

        public DataContractBuilder AddProperty(String propertyName, Type propertyType, Action<DataMemberBuilder> property)
        {
            // The backing field takes the property name with a leading underscore, so a property
            // "RowCount" is stored in "_RowCount".
            FieldBuilder field = _typeBuilder.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);
            PropertyBuilder propertyBuilder = _typeBuilder.DefineProperty(propertyName, PropertyAttributes.None, propertyType, null);
            const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

            // The getter loads this, reads the backing field and returns its value.
            MethodBuilder getter = _typeBuilder.DefineMethod("get_" + propertyName, accessor, propertyType, Type.EmptyTypes);
            ILGenerator il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, field);
            il.Emit(OpCodes.Ret);

            // The setter loads this and the incoming value, then stores the value in the backing
            // field; it returns void.
            MethodBuilder setter = _typeBuilder.DefineMethod("set_" + propertyName, accessor, null, new[] { propertyType });
            il = setter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, field);
            il.Emit(OpCodes.Ret);

            // Only after the accessors are bound does reflection, and so any serializer, see a
            // read-write property.
            propertyBuilder.SetGetMethod(getter);
            propertyBuilder.SetSetMethod(setter);

            // The callback runs after the property is complete; a null callback leaves the
            // property with no attributes.
            property?.Invoke(new DataMemberBuilder(propertyBuilder));
            return this;
        }
    }

    /// <summary>
    /// Sets the attributes of one property of a DataContractBuilder.
    /// </summary>
    public class DataMemberBuilder
    {
        private readonly PropertyBuilder _propertyBuilder;

        public DataMemberBuilder(PropertyBuilder propertyBuilder)
        {
            _propertyBuilder = propertyBuilder;
        }

        public DataMemberBuilder SetAttribute(Attribute attribute)
        {
            _propertyBuilder.SetCustomAttribute(BuilderHelper.GetAttributeConstructor(attribute));
            return this;
        }

        public DataMemberBuilder SetAttribute(Type attributeType)
        {
            // A null argument list becomes an empty one, so the attribute type's parameterless
            // constructor is used.
            _propertyBuilder.SetCustomAttribute(BuilderHelper.GetAttributeConstructor(attributeType, null));
            return this;
        }

        /// <summary>
        /// Copies the attributes that stand on a member of the source type.
        /// </summary>
        public DataMemberBuilder CloneAttributes(MemberInfo memberInfo)
        {
            // Each attribute is copied with its constructor arguments and its named property and
            // field values as they stand on the source member.
            foreach (CustomAttributeData data in memberInfo.GetCustomAttributesData())
            {
                _propertyBuilder.SetCustomAttribute(BuilderHelper.GetAttributeConstructor(data));
            }
            return this;
        }
    }
}
