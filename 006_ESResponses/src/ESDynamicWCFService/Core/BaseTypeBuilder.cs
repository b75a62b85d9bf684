using System;
using System.Reflection;
using System.Reflection.Emit;


namespace ESDynamicWCFService.Core
{
    /// <summary>
    /// Defines a type in the shared run-time module. Built types are kept in TypeCache under the
    /// name they were asked for; a name asked for again gets a new type that replaces the old one.
    /// </summary>
    public abstract class BaseTypeBuilder
    {
        private static readonly ModuleBuilder _moduleBuilder = AppDomain.CurrentDomain
            .DefineDynamicAssembly(new AssemblyName("ESDynamicTypes"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("ESDynamicTypes");
        private static int _typeCount;

        protected TypeBuilder _typeBuilder;
        protected string _typeName;

        protected BaseTypeBuilder(String typeName, String typeNamespace, Type baseType)
        {
            _typeName = String.IsNullOrEmpty(typeNamespace) ? typeName : typeNamespace + "." + typeName;

            lock (_moduleBuilder)
            {
                // The module cannot hold two types of one name, so a rebuilt type gets a suffix.
                string clrName = _typeName;
                if (_moduleBuilder.GetType(clrName) != null)
                {
                    clrName += "_" + (++_typeCount);
                }
                _typeBuilder = _moduleBuilder.DefineType(clrName, TypeAttributes.Public | TypeAttributes.Class, baseType);
            }
        }

        public static bool TryGetType(string typeName, out Type type)
        {
            return TypeCache.CheckCache(typeName, out type);
        }

        public virtual Type Build()
        {
            Type type;
            lock (_moduleBuilder)
            {
                type = _typeBuilder.CreateType();
            }
            TypeCache.Remove(_typeName);
            TypeCache.Add(_typeName, type);
            return type;
        }
    }
}
