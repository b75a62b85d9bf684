/*
 * Adds one method to a type under construction. Its signature and attributes come from another
 * method, and its body only throws NotSupportedException. CreateMethod defines the method,
 * SetSignature and SetAttribute shape it, and Build gives it a body. Build must run before the
 * owning type is created, because CreateType rejects a concrete method that has no body.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;


namespace ESDynamicWCFService.Core
{
    /// <summary>
    /// One operation of the service type. Its body is never run: the operation's ESOperationAttribute
    /// replaces the invoker.
    /// </summary>
    public class OperationContractBuilder
    {
        private readonly MethodBuilder _methodBuilder;

        protected OperationContractBuilder(MethodBuilder methodBuilder)
        {
            _methodBuilder = methodBuilder;
        }

        public static OperationContractBuilder CreateMethod(TypeBuilder typeBuilder, String methodName)
        {
            // The method starts as a public virtual method that returns object and takes no
            // parameters; SetSignature replaces both.
            MethodBuilder method = typeBuilder.DefineMethod(methodName, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                typeof(object), Type.EmptyTypes);
            return new OperationContractBuilder(method);
        }

        /// <summary>
        /// The operation's return type and its parameters, by type and name.
        /// </summary>
        public OperationContractBuilder SetSignature(Type returnType, ParameterInfo[] parameters)
        {
            _methodBuilder.SetReturnType(returnType);
            _methodBuilder.SetParameters(Array.ConvertAll(parameters, p => p.ParameterType));
            for (int i = 0; i < parameters.Length; i++)
            {
                // Parameter positions start at 1 because position 0 stands for the return value.
                _methodBuilder.DefineParameter(i + 1, ParameterAttributes.None, parameters[i].Name);
            }
            return this;
        }

        public OperationContractBuilder SetAttribute(Attribute attribute)
        {
            _methodBuilder.SetCustomAttribute(BuilderHelper.GetAttributeConstructor(attribute));
            return this;
        }

        public void Build()
        {
            ILGenerator il = _methodBuilder.GetILGenerator();
            // The emitted body creates and throws a NotSupportedException.
            il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Throw);
        }
    }
}
