using ESDynamicWCFService.Core;
using ESDynamicWCFService.Core.OperationAttributes;
using ESDynamicWCFService.Core.WcfInfrastructure;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ESWebService
{
    /// <summary>
    /// The factory that ESWeb.svc names. It builds the service "ESWeb" at run time with
    /// ServiceContractBuilder: an operation for each operation of IESWebBase, with its parameters
    /// and response type, and HandleNotFound for any other name (the published objects). Every
    /// operation is answered by DataAccessOperationAtrtibute, which hands the call to the session's
    /// ESWeb. Endpoints: ESWeb.svc/json/&lt;operation&gt; (query string or JSON body in, JSON out)
    /// and ESWeb.svc/soap.
    /// </summary>
    public class ESWebServiceHostFactory : ServiceHostFactory
    {
        private static readonly object _buildLock = new object();
        private static Type _serviceType;

        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            Type serviceType = ServiceTypeGet();
            var host = new ServiceHost(serviceType, baseAddresses);

            var webBinding = new WebHttpBinding { MaxReceivedMessageSize = int.MaxValue, TransferMode = TransferMode.StreamedResponse, ContentTypeMapper = new ESStreamHttpBehavior.RawContentTypeMapper() };
            host.AddServiceEndpoint(serviceType, webBinding, "json").Behaviors.Add(new ESStreamHttpBehavior());
            host.AddServiceEndpoint(serviceType, new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, "soap").Behaviors.Add(new SoapStreamBehavior());
            return host;
        }

        /// <summary>
        /// On the SOAP endpoint, an operation that takes the raw body (one Stream parameter) takes
        /// its element's base64 content, as the contract has it, or else the element's text: the
        /// clients' proxies send ESViewBySql's SQL as a string.
        /// </summary>
        private class SoapStreamBehavior : IEndpointBehavior
        {
            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                foreach (DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations)
                {
                    var parts = endpoint.Contract.Operations.Find(operation.Name).Messages[0].Body.Parts;
                    if (parts.Count == 1 && parts[0].Type == typeof(Stream))
                        operation.Formatter = new SoapStreamFormatter(operation.Formatter);
                }
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }

        private class SoapStreamFormatter : IDispatchMessageFormatter
        {
            private readonly IDispatchMessageFormatter _formatter;

            public SoapStreamFormatter(IDispatchMessageFormatter formatter)
            {
                _formatter = formatter;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                string text = "";
                using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
                {
                    reader.ReadStartElement();
                    if (reader.IsStartElement())
                        text = reader.ReadElementContentAsString();
                }
                bool base64 = text.Length % 4 == 0 && Regex.IsMatch(text, "^[A-Za-z0-9+/]*={0,2}$");
                parameters[0] = new MemoryStream(base64 ? Convert.FromBase64String(text) : Encoding.UTF8.GetBytes(text));
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                return _formatter.SerializeReply(messageVersion, parameters, result);
            }
        }

        public static Type ServiceTypeGet()
        {
            lock (_buildLock)
            {
                if (_serviceType == null)
                {
                    ServiceContractBuilder builder = ServiceContractBuilder.GetBuilder();
                    foreach (MethodInfo method in typeof(IESWebBase).GetMethods())
                    {
                        builder.AddOperation(method.Name, op => op
                            .SetSignature(method.ReturnType, method.GetParameters())
                            .SetAttribute(new OperationContractAttribute())
                            .SetAttribute(WebInvokeGet(method))
                            .SetAttribute(new DataAccessOperationAtrtibute()));
                    }
                    builder.AddOperation("HandleNotFound", op => op
                        .SetSignature(typeof(Stream), new ParameterInfo[0])
                        .SetAttribute(new OperationContractAttribute())
                        .SetAttribute(new WebInvokeAttribute { Method = "*", UriTemplate = "*" })
                        .SetAttribute(new DataAccessOperationAtrtibute()));
                    _serviceType = builder.Build();
                }
                return _serviceType;
            }
        }

        /// <summary>
        /// The operation's web attribute as IESWebBase declares it, but for a GET the parameters
        /// are bound from the query string by name (no UriTemplate), a Stream parameter takes the
        /// whole body, and several parameters come in a wrapped body.
        /// </summary>
        private static WebInvokeAttribute WebInvokeGet(MethodInfo method)
        {
            var declared = method.GetCustomAttributes(typeof(WebInvokeAttribute), false).Cast<WebInvokeAttribute>().FirstOrDefault() ?? new WebInvokeAttribute();
            var web = new WebInvokeAttribute
            {
                Method = declared.Method ?? "POST",
                RequestFormat = declared.RequestFormat,
                ResponseFormat = declared.ResponseFormat
            };
            if (web.Method != "GET")
            {
                web.UriTemplate = declared.UriTemplate;
                ParameterInfo[] parameters = method.GetParameters();
                web.BodyStyle = parameters.Any(p => p.ParameterType == typeof(Stream)) ? WebMessageBodyStyle.Bare
                    : parameters.Length > 1 && declared.BodyStyle == WebMessageBodyStyle.Bare ? WebMessageBodyStyle.WrappedRequest : declared.BodyStyle;
            }
            return web;
        }
    }
}
