/*
 * Assembles a dynamic service contract type with reflection emit. Construction marks the type with
 * ServiceContractAttribute. Each AddOperation call defines one method, lets the caller configure
 * it, then builds it, and returns the builder so calls can be chained.
 */
using System;
using System.Reflection.Emit;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Web;


namespace ESDynamicWCFService.Core
{
    public class ServiceContractBuilder : BaseTypeBuilder
    {
        public static readonly string DefaultName = "ESWeb";


        /// <summary>
        /// Protected, so instances come from GetBuilder; passes an empty second argument and
        /// BaseService as the base type.
        /// </summary>
        protected ServiceContractBuilder(String serviceName)
            : base(serviceName, String.Empty, typeof(BaseService))
        {
            this.SetContractAttribute();
        }

        public static ServiceContractBuilder GetBuilder(String serviceName)
        {
            // Null, empty or whitespace names are rejected before any type is created.
            if (String.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentException("serviceName");
            }

            return new ServiceContractBuilder(serviceName);
        }

        public static ServiceContractBuilder GetBuilder()
        {
            return new ServiceContractBuilder(DefaultName);
        }

        public ServiceContractBuilder AddOperation(String methodName, Action<OperationContractBuilder> operation)
        {
            OperationContractBuilder builder = OperationContractBuilder.CreateMethod(this._typeBuilder, methodName);
            // The callback configures the method before Build runs; a null operation fails here,
            // so Build is never reached.
            operation.Invoke(builder);
            builder.Build();

            return this;
        }

        private ServiceContractBuilder SetContractAttribute()
        {
            CustomAttributeBuilder attributeBuilder = BuilderHelper.GetAttributeConstructor(typeof(ServiceContractAttribute), null);
            this._typeBuilder.SetCustomAttribute(attributeBuilder);
            return this;
        }

    }

}
