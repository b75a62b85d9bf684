using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Serialization;
using RenneNia;


namespace ESDynamicWCFService.Core
{
    public static class BuilderHelper
    {
        /// <summary>
        /// An attribute for a built type or member, made with the constructor that takes the given
        /// arguments (none when null).
        /// </summary>
        public static CustomAttributeBuilder GetAttributeConstructor(Type attributeType, object[] arguments)
        {
            arguments = arguments ?? new object[0];
            ConstructorInfo constructor = attributeType.GetConstructor(arguments.Select(x => x.GetType()).ToArray());
            return new CustomAttributeBuilder(constructor, arguments);
        }

        /// <summary>
        /// The same attribute as an instance: its parameterless constructor, and each public
        /// property whose value differs from a new instance's.
        /// </summary>
        public static CustomAttributeBuilder GetAttributeConstructor(Attribute attribute)
        {
            Type attributeType = attribute.GetType();
            object defaults = Activator.CreateInstance(attributeType);
            var properties = attributeType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.CanRead && !Equals(p.GetValue(attribute, null), p.GetValue(defaults, null)))
                .ToArray();
            return new CustomAttributeBuilder(attributeType.GetConstructor(Type.EmptyTypes), new object[0],
                properties, properties.Select(p => p.GetValue(attribute, null)).ToArray());
        }

        /// <summary>
        /// A copy of an attribute as it stands on a member.
        /// </summary>
        public static CustomAttributeBuilder GetAttributeConstructor(CustomAttributeData data)
        {
            var properties = data.NamedArguments.Where(x => x.MemberInfo is PropertyInfo).ToList();
            var fields = data.NamedArguments.Where(x => x.MemberInfo is FieldInfo).ToList();
            return new CustomAttributeBuilder(data.Constructor,
                data.ConstructorArguments.Select(x => ArgumentValue(x)).ToArray(),
                properties.Select(x => (PropertyInfo)x.MemberInfo).ToArray(), properties.Select(x => ArgumentValue(x.TypedValue)).ToArray(),
                fields.Select(x => (FieldInfo)x.MemberInfo).ToArray(), fields.Select(x => ArgumentValue(x.TypedValue)).ToArray());
        }

        private static object ArgumentValue(CustomAttributeTypedArgument argument)
        {
            var items = argument.Value as IEnumerable<CustomAttributeTypedArgument>;
            if (items == null)
                return argument.Value;
            Array array = Array.CreateInstance(argument.ArgumentType.GetElementType(), items.Count());
            int i = 0;
            foreach (var item in items)
                array.SetValue(ArgumentValue(item), i++);
            return array;
        }

        /// <summary>
        /// The public instance properties and fields of a type that XML serialization keeps.
        /// </summary>
        public static IEnumerable<MemberInfo> GetProprtiesAndFields(Type type)
        {
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Cast<MemberInfo>();
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>();
            return properties.Concat(fields).Where(m => !m.IsDefined(typeof(XmlIgnoreAttribute), true)).ToList();
        }

        public static bool IsList(MemberInfo memberInfo)
        {
            Type type = memberInfo.GetMemberType();
            return type != typeof(string) && type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type);
        }

        /// <summary>
        /// The name of a type built for one service method, e.g. "GetView" and "SQLResponse" give
        /// "GetViewSQLResponse".
        /// </summary>
        public static string GetUniqueName(string typeName, string methodName)
        {
            return TextUtils.CleanName(methodName) + typeName;
        }
    }
}
