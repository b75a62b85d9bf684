/*
 * Operation attributes that replace the dispatcher's invoker for the operation they decorate.
 * ApplyDispatchBehavior installs the attribute itself as the invoker and records the operation's
 * parameter count, which AllocateInputs then uses to size the input array. The data access and
 * input object variants run the call through MiscUtils.InvokeOperation with HttpContext.Current
 * set to the request's context for the duration of the call. The authentication variant returns an
 * empty object without calling the service.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ESDynamicWCFService.Core.OperationAttributes
{
    public class ESOperationAttribute : Attribute, System.ServiceModel.Dispatcher.IOperationInvoker, System.ServiceModel.Description.IOperationBehavior
    {
        /// <summary>
        /// This holds 30 until ApplyDispatchBehavior replaces it with the operation's real
        /// parameter count.
        /// </summary>
        private int _inputCount = 30;

        public virtual Object[] AllocateInputs()
        {
            // One slot per parameter of the operation (30 until it is applied); Mono's request
            // formatters need the exact count.
            return new object[_inputCount];
        }

        /// <summary>
        /// The base invoker throws, so each attribute actually applied must override Invoke. Only
        /// the synchronous path exists, matching IsSynchronous returning true.
        /// </summary>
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

        /// <summary>
        /// WCF calls this while building the dispatcher, before any request, so the count is in
        /// place before the first AllocateInputs. Messages[0] is the request message, and its body
        /// parts are the parameters.
        /// </summary>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Invoker = this;
            _inputCount = operationDescription.Messages[0].Body.Parts.Count;
        }

        public void Validate(OperationDescription operationDescription)
        {

        }

        /// <summary>
        /// Mono's WCF runs an operation without the ASP.NET request as HttpContext.Current, which
        /// the service reads (session cookie, URL, query string); it is taken from the channel's
        /// request context for the call.
        /// </summary>
        protected static object InvokeInHttpContext(Func<object> invoke)
        {
            // The context is left as it is when one already exists or when no WCF operation is
            // running. In those cases the call runs directly.
            if (System.Web.HttpContext.Current != null || OperationContext.Current == null)
            {
                return invoke();
            }
            // If the request context cannot be recovered, this sets null and the call runs without
            // a context.
            System.Web.HttpContext.Current = RequestHttpContext();
            try
            {
                return invoke();
            }
            finally
            {
                // Resetting in finally keeps the thread from carrying this request's context into
                // later work, even when the operation throws.
                System.Web.HttpContext.Current = null;
            }
        }

        /// <summary>
        /// The ASP.NET request of the current call, from the channel's request context.
        /// </summary>
        public static System.Web.HttpContext RequestHttpContext()
        {
            // This reads the request context's private "context" field and then that object's
            // "Source" property by reflection. Any missing step, or a Source that is not an
            // HttpContext, yields null instead of throwing.
            object requestContext = OperationContext.Current?.RequestContext;
            object contextInfo = requestContext?.GetType().GetField("context", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(requestContext);
            return contextInfo?.GetType().GetProperty("Source")?.GetValue(contextInfo, null) as System.Web.HttpContext;
        }

        /// <summary>
        /// True only when the method carries exactly XmlSerializerFormatAttribute. A subclass of
        /// that attribute does not count, because types are compared for equality.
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
            // No out or ref results are returned; the operation's return value is the whole reply.
            outputs = new object[0];
            return InvokeInHttpContext(() => ESWebService.Utils.MiscUtils.InvokeOperation(instance, webParams));
        }
    }

    public class AuthenticationOperationAttribute : ESOperationAttribute
    {
        /// <summary>
        /// Always two slots, whatever the operation's parameter count.
        /// </summary>
        public override object[] AllocateInputs()
        {
            return new object[2];
        }

        public override object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            outputs = new object[0];
            // The inputs are ignored and the service instance is never called. The reply is an
            // empty object.
            return new object();
        }
    }

    public class InputObjectOperationAttribute : ESOperationAttribute
    {
        public override object Invoke(object instance, object[] webParams, out object[] outputs)
        {
            outputs = new object[0];
            return InvokeInHttpContext(() => ESWebService.Utils.MiscUtils.InvokeOperation(instance, webParams));
        }
    }
}
