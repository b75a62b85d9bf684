using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ESDynamicWCFService.Core.OperationAttributes
{
    /// <summary>
    /// Marks an operation and makes this attribute its dispatch invoker. Subclasses override Invoke
    /// to choose how the call is handled.
    /// </summary>
    public class ESOperationAttribute : Attribute, System.ServiceModel.Dispatcher.IOperationInvoker, System.ServiceModel.Description.IOperationBehavior
    {
        public virtual Object[] AllocateInputs()
        {
            // Fixed-size input array; with DeserializeRequest a no-op, these slots stay null
            // unless something else fills them.
            return new object[30];
        }

        public virtual object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the synchronous path is supported, so WCF never calls InvokeBegin/InvokeEnd.
        /// </summary>
        public bool IsSynchronous
        {
            get { return true; }
        }

        #region IOperationBehavior Members

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {

        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // Replaces the default invoker, so the service method itself is not called unless
            // Invoke forwards to it.
            dispatchOperation.Invoker = this;
        }

        public void Validate(OperationDescription operationDescription)
        {

        }

        /// <summary>
        /// A method marked with XmlSerializerFormatAttribute is treated as returning a flattened
        /// response.
        /// </summary>
        protected bool IsFlattenedResponse(MethodInfo methodInfo)
        {
            return methodInfo.GetCustomAttributes(false).Any(x => x.GetType() == typeof(XmlSerializerFormatAttribute));
        }
        #endregion
    }

    public class DataAccessOperationAtrtibute : ESOperationAttribute
    {
        public override object Invoke(object instance, object[] webParams, out object[] outputs)
        {
            outputs = new object[0];
            // Routes all marked operations through one shared invoker; there are no out
            // parameters.
            return ESWebService.Utils.MiscUtils.InvokeOperation(instance, webParams);
        }
    }

    public class AuthenticationOperationAttribute : ESOperationAttribute
    {
        public override object[] AllocateInputs()
        {
            // Returns a bare object without touching the instance or the inputs.
            return new object[2];
        }

        public override object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            outputs = new object[0];
            return new object();
        }
    }

    public class InputObjectOperationAttribute : ESOperationAttribute
    {
        public override object Invoke(object instance, object[] webParams, out object[] outputs)
        {
            outputs = new object[0];
            return ESWebService.Utils.MiscUtils.InvokeOperation(instance, webParams);
        }
    }
}
