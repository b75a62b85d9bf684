/*
 * Web HTTP endpoint behaviors that swap in custom message formatters. ESWebHttpBehavior writes
 * each reply as JavaScriptSerializer JSON, and ESXMLWebHttpBehavior writes the text produced by
 * NamespacelessXmlSerializer, both as raw bodies. ESStreamHttpBehavior binds requests through
 * JsonRequestDispatchMessageFormatter, passes Stream results through the stock web formatter with
 * a JSON content type, records the selected operation's name on the message, and turns operation
 * errors into HTTP 500. The client-side formatters throw, so these behaviors serve only the
 * dispatch side. The request formatter reads the body through the HttpContext that
 * ESOperationAttribute.RequestHttpContext recovers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using RenneNia;

namespace ESDynamicWCFService.Core.WcfInfrastructure
{
    /// <summary>
    /// Only the reply side is replaced. Requests are still bound by the stock WebHttpBehavior
    /// request formatter.
    /// </summary>
    public class ESWebHttpBehavior : WebHttpBehavior
    {
        protected override System.ServiceModel.Dispatcher.IDispatchMessageFormatter  GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new JsonDispatchMessageFormatter(operationDescription, isRequest: false);
        }

        protected override System.ServiceModel.Dispatcher.IClientMessageFormatter GetRequestClientFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            // The client formatter throws on use, so this behavior cannot be used on a client
            // endpoint.
            return new JsonClientMessageFormatter();
        }
    }

    /// <summary>
    /// Used with a binding whose content type mapper is RawContentTypeMapper, so every request body
    /// arrives raw for JsonRequestDispatchMessageFormatter.
    /// </summary>
    public class ESStreamHttpBehavior : WebHttpBehavior
    {
        /// <summary>
        /// Mono's web dispatcher does not record the operation's name as "HttpOperationName",
        /// which HttpUtils.GetOperationName reads.
        /// </summary>
        protected override System.ServiceModel.Dispatcher.WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
        {
            return new NamedOperationSelector(endpoint);
        }

        /// <summary>
        /// On Mono an operation's exception becomes a SOAP fault that the web encoder cannot write;
        /// the handler answers HTTP 500 instead.
        /// </summary>
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        {
            base.AddServerErrorHandlers(endpoint, endpointDispatcher);
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new HttpErrorHandler());
        }

        private class NamedOperationSelector : System.ServiceModel.Dispatcher.WebHttpDispatchOperationSelector
        {
            public NamedOperationSelector(ServiceEndpoint endpoint) : base(endpoint)
            {
            }

            protected override string SelectOperation(ref Message message, out bool uriMatched)
            {
                // The base selector does the URI template matching, so name and uriMatched are
                // exactly what the stock selector would produce.
                string name = base.SelectOperation(ref message, out uriMatched);
                message.Properties["HttpOperationName"] = name;
                // As under IIS, Via is the request's address with its query, which HttpUtils reads.
                message.Properties.Via = message.Headers.To ?? message.Properties.Via;
                return name;
            }
        }

        private class HttpErrorHandler : System.ServiceModel.Dispatcher.IErrorHandler
        {
            /// <summary>
            /// Returning false keeps the dispatcher's default handling of the error; this handler
            /// only shapes the reply.
            /// </summary>
            public bool HandleError(Exception error)
            {
                return false;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                // Unmatched addresses keep the fault the web behavior already built, so they are
                // not turned into a 500.
                if (error is EndpointNotFoundException)
                {
                    return;
                }
                // The reply has an empty body with status 500, so no exception detail reaches the
                // client.
                fault = Message.CreateMessage(version, null);
                fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty() { StatusCode = System.Net.HttpStatusCode.InternalServerError });
            }
        }

        protected override System.ServiceModel.Dispatcher.IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            // The stock formatter is passed in so GET requests and Stream-body operations still
            // bind the standard way.
            return new JsonRequestDispatchMessageFormatter(operationDescription, base.GetRequestDispatchFormatter(operationDescription, endpoint));
        }

        /// <summary>
        /// The binding's content type mapper: every body is read raw, whatever its content type,
        /// so that the request formatter gets it as the client sent it.
        /// </summary>
        public class RawContentTypeMapper : WebContentTypeMapper
        {
            /// <summary>
            /// Returning Raw for every content type, JSON included, keeps the web encoder from
            /// parsing the body before the formatter sees it.
            /// </summary>
            public override WebContentFormat GetMessageFormatForContentType(string contentType)
            {
                return WebContentFormat.Raw;
            }
        }

        protected override System.ServiceModel.Dispatcher.IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            // The stock reply formatter is wrapped, so it does the actual writing of the Stream
            // result.
            return new StreamDispatchMessageFormatter(operationDescription, isRequest: false, base.GetReplyDispatchFormatter(operationDescription, endpoint));
        }

        protected override System.ServiceModel.Dispatcher.IClientMessageFormatter GetRequestClientFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new JsonClientMessageFormatter();
        }
    }

        /// <summary>
        /// Like ESWebHttpBehavior, but the reply body is serializer text with no content type
        /// header set.
        /// </summary>
        public class ESXMLWebHttpBehavior : WebHttpBehavior
    {
        protected override System.ServiceModel.Dispatcher.IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new XMLDispatchMessageFormatter(operationDescription, isRequest: false);
        }

        protected override System.ServiceModel.Dispatcher.IClientMessageFormatter GetRequestClientFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            return new JsonClientMessageFormatter();
        }
    }

    /// <summary>
    /// Both members throw, so any client-side use of these behaviors fails on the first call.
    /// </summary>
    public class JsonClientMessageFormatter : System.ServiceModel.Dispatcher.IClientMessageFormatter
    {
        public object DeserializeReply(Message message, object[] parameters)
        {
            throw new NotImplementedException();
        }

        public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Writes the operation's result as JSON text in a raw body. The request side is a no-op.
    /// </summary>
    public class JsonDispatchMessageFormatter : System.ServiceModel.Dispatcher.IDispatchMessageFormatter
    {
        private OperationDescription _operation;
        Dictionary<string, int> parameterNames;

        public JsonDispatchMessageFormatter(OperationDescription operation, bool isRequest)
        {
            _operation = operation;
            // The name-to-position table is built only for request formatters whose operation has
            // more than one parameter. The behaviors here create it with isRequest false.
            if (isRequest)
            {
                int count = operation.Messages[0].Body.Parts.Count;
                if (count > 1)
                {
                    parameterNames = new Dictionary<string, int>();
                    for (int i = 0; i < count; i++)
                    {
                        parameterNames.Add(operation.Messages[0].Body.Parts[i].Name, i);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is bound here, so parameters keep the values they had on allocation.
        /// </summary>
        public void DeserializeRequest(Message message, object[] parameters)
        {
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            string resultJson = "";
            // A null result gives an empty body, still sent as application/json.
            if (result != null)
            {
                // This lifts JavaScriptSerializer's default length limit, beyond which Serialize
                // throws, so large results serialize fully.
                jsonSerializer.MaxJsonLength = int.MaxValue;
                // Serialize the object to JSON format
                resultJson = jsonSerializer.Serialize(result);
            }

            // Encode the response string as an array of UTF-8 bytes
            byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(resultJson);

            // Messages[1] is the operation's reply message, whose action the reply carries.
            Message replyMessage = Message.CreateMessage(messageVersion, _operation.Messages[1].Action, new RawBodyWriter(bodyBytes));

            // Set Raw body writer
            replyMessage.Properties.Add("WebBodyFormatMessageProperty", new WebBodyFormatMessageProperty(WebContentFormat.Raw));

            // Set content-Type to application/json
            HttpResponseMessageProperty property = new HttpResponseMessageProperty();
            property.Headers[System.Net.HttpResponseHeader.ContentType] = "application/json";
            replyMessage.Properties.Add(HttpResponseMessageProperty.Name, property);
            
            return replyMessage;

        }

        /// <summary>
        /// Passing true to the base marks the body as buffered, so it can be written more than
        /// once.
        /// </summary>
        private class RawBodyWriter : BodyWriter
        {
            // The result of the service operation
            private byte[] _content;

            public RawBodyWriter(byte[] content)
                : base(true)
            {
                _content = content;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                // Write raw XML element for the JSON result
                writer.WriteStartElement("Binary");
                // The web encoder's raw mode takes a single Binary element of base64 content and
                // sends the decoded bytes, here the UTF-8 JSON.
                writer.WriteBase64(_content, 0, _content.Length);
                writer.WriteEndElement();
            }
        }

    }

    /// <summary>
    /// Binds an operation's parameters from the request as its clients send it. A GET, and an
    /// operation that takes the raw body (a Stream parameter), go to the web formatter; any other
    /// operation's parameters come from its JSON body, by name where the body is wrapped. Mono's
    /// web formatter binds no wrapped JSON body, and its channel drops the body of a DELETE, so
    /// the body is read from the request. An empty body leaves the parameters unset.
    /// </summary>
    public class JsonRequestDispatchMessageFormatter : System.ServiceModel.Dispatcher.IDispatchMessageFormatter
    {
        private OperationDescription _operation;
        private System.ServiceModel.Dispatcher.IDispatchMessageFormatter _webFormatter;

        public JsonRequestDispatchMessageFormatter(OperationDescription operation, System.ServiceModel.Dispatcher.IDispatchMessageFormatter webFormatter)
        {
            _operation = operation;
            _webFormatter = webFormatter;
        }

        /// <summary>
        /// Parameters are filled in place by position, matching the order of the request message's
        /// body parts.
        /// </summary>
        public void DeserializeRequest(Message message, object[] parameters)
        {
            MessagePartDescriptionCollection parts = _operation.Messages[0].Body.Parts;
            object request;
            // When the HTTP request property is missing, the method counts as not GET, so the body
            // path is taken.
            message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out request);
            if ((request as HttpRequestMessageProperty)?.Method == "GET" || parts.Any(p => p.Type == typeof(Stream)))
            {
                _webFormatter.DeserializeRequest(message, parameters);
                return;
            }
            // This reads the body from the ASP.NET request rather than from the message, so
            // RequestHttpContext must return the current request. The stream is read from its
            // current position to the end.
            string body = new StreamReader(OperationAttributes.ESOperationAttribute.RequestHttpContext().Request.InputStream).ReadToEnd();
            // A blank or whitespace body returns before parsing, so every parameter keeps its
            // allocated value.
            if (body.Trim().Length == 0)
            {
                return;
            }
            JToken json = JToken.Parse(body);
            // The body style is taken from the operation's WebInvokeAttribute. An operation
            // without one counts as Bare.
            WebMessageBodyStyle style = _operation.Behaviors.Find<WebInvokeAttribute>()?.BodyStyle ?? WebMessageBodyStyle.Bare;
            // More than one parameter always means a wrapped body. For example, parts a and b with
            // body {"a":1,"b":"x"} bind 1 and "x". One parameter with Bare style takes the whole
            // JSON value.
            bool wrapped = parts.Count > 1 || style == WebMessageBodyStyle.Wrapped || style == WebMessageBodyStyle.WrappedRequest;
            for (int i = 0; i < parts.Count; i++)
            {
                // When the body is wrapped but is not a JSON object, or lacks a parameter's name,
                // that parameter stays unset. Name matching is exact, because JObject's indexer is
                // case-sensitive.
                JToken value = wrapped ? (json as JObject)?[parts[i].Name] : json;
                if (value != null)
                {
                    var serializer = new DataContractJsonSerializer(parts[i].Type);
                    // Each value is written back as compact JSON and read by
                    // DataContractJsonSerializer. Data contract rules, not Json.NET's, therefore
                    // decide member names and date formats.
                    parameters[i] = serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(value.ToString(Newtonsoft.Json.Formatting.None))));
                }
            }
        }

        /// <summary>
        /// Only binding is customised; replies go through the wrapped stock formatter unchanged.
        /// </summary>
        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            return _webFormatter.SerializeReply(messageVersion, parameters, result);
        }
    }

    /// <summary>
    /// The stock web formatter writes the Stream reply, and this formatter forces a JSON content
    /// type on it. The request side is a no-op.
    /// </summary>
    public class StreamDispatchMessageFormatter : System.ServiceModel.Dispatcher.IDispatchMessageFormatter
    {
        private OperationDescription _operation;
        private System.ServiceModel.Dispatcher.IDispatchMessageFormatter _webFormatter;
        Dictionary<string, int> parameterNames;

        public StreamDispatchMessageFormatter(OperationDescription operation, bool isRequest, System.ServiceModel.Dispatcher.IDispatchMessageFormatter webFormatter)
        {
            _operation = operation;
            _webFormatter = webFormatter;
            // As in JsonDispatchMessageFormatter, the table is built only for request formatters
            // with more than one parameter.
            if (isRequest)
            {
                int count = operation.Messages[0].Body.Parts.Count;
                if (count > 1)
                {
                    parameterNames = new Dictionary<string, int>();
                    for (int i = 0; i < count; i++)
                    {
                        parameterNames.Add(operation.Messages[0].Body.Parts[i].Name, i);
                    }
                }
            }
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {

            // The result must be a Stream; any other return type makes the cast throw. The content
            // type is always application/json, whatever the stream holds. Mono has no
            // WebOperationContext.CreateStreamResponse; its web formatter sends a Stream result as
            // the raw body.
            Message reply = _webFormatter.SerializeReply(messageVersion, parameters, (Stream)result);
            object property;
            // The stock reply may lack an HTTP response property. One is added so the content type
            // header always has somewhere to go.
            if (!reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out property))
            {
                property = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, property);
            }
            ((HttpResponseMessageProperty)property).Headers[System.Net.HttpResponseHeader.ContentType] = "application/json";
            return reply;

        }

    }

    
    /// <summary>
    /// Writes the result as the text NamespacelessXmlSerializer produces for its runtime type, in a
    /// raw body. The request side is a no-op.
    /// </summary>
    public class XMLDispatchMessageFormatter : System.ServiceModel.Dispatcher.IDispatchMessageFormatter
    {
        private OperationDescription _operation;
        Dictionary<string, int> parameterNames;

        public XMLDispatchMessageFormatter(OperationDescription operation, bool isRequest)
        {
            _operation = operation;
            if (isRequest)
            {
                int count = operation.Messages[0].Body.Parts.Count;
                if (count > 1)
                {
                    parameterNames = new Dictionary<string, int>();
                    for (int i = 0; i < count; i++)
                    {
                        parameterNames.Add(operation.Messages[0].Body.Parts[i].Name, i);
                    }
                }
            }
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {

            string resultJson = "";
            if (result != null)
            {
                // The runtime type, not the declared return type, is passed to the serializer. The
                // stream is disposed once it has been read to text.
                using (Stream stream = NamespacelessXmlSerializer.Serialize(result, result.GetType()))
                {
                    resultJson = new StreamReader(stream).ReadToEnd();
                }
            }

            // Encode the response string as an array of UTF-8 bytes
            byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(resultJson);

            Message replyMessage = Message.CreateMessage(messageVersion, _operation.Messages[1].Action, new RawBodyWriter(bodyBytes));

            // Set Raw body writer
            replyMessage.Properties.Add("WebBodyFormatMessageProperty", new WebBodyFormatMessageProperty(WebContentFormat.Raw));

            // An empty response property is attached, so no content type header is set here,
            // unlike the JSON formatter.
            HttpResponseMessageProperty property = new HttpResponseMessageProperty();
            replyMessage.Properties.Add(HttpResponseMessageProperty.Name, property);

            return replyMessage;

        }

        /// <summary>
        /// Same raw-body writer as the JSON formatter. The base constructor's true marks the body
        /// buffered, so it can be written more than once.
        /// </summary>
        private class RawBodyWriter : BodyWriter
        {
            // The result of the service operation
            private byte[] _content;

            public RawBodyWriter(byte[] content)
                : base(true)
            {
                _content = content;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                // Write raw XML element for the XML result
                writer.WriteStartElement("Binary");
                // The web encoder's raw mode unwraps this Binary element and sends the decoded
                // UTF-8 bytes as the HTTP body.
                writer.WriteBase64(_content, 0, _content.Length);
                writer.WriteEndElement();
            }
        }

    }

}
