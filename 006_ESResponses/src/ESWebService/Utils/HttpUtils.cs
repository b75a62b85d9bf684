/*
 * Reads facts about the call being served from the ambient OperationContext.Current and
 * HttpContext.Current: the operation name, the last path segment of the request URL or endpoint
 * address, and the query-string names and values. The URL and query helpers fall back to an empty
 * string or empty array when a piece of context is missing, while GetOperationName does no such
 * check.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Web;

namespace ESWebService.Utils
{
    public class HttpUtils
    {
        public static string GetOperationName()
        {
            object operationName;
            OperationContext context = OperationContext.Current;
            // Prefers the name stored under HttpOperationName in the request message properties;
            // otherwise it matches the Action header against the dispatcher's operations, and if
            // none matches, reading Name on the null result throws.
            if (!context.RequestContext.RequestMessage.Properties.TryGetValue("HttpOperationName", out operationName))
            {
                string action = context.IncomingMessageHeaders.Action;
                operationName = context.EndpointDispatcher.DispatchRuntime.Operations
                    .FirstOrDefault(o => String.Equals(o.Action, action)).Name;
            }
            return (string)operationName;
        }

        public static string GetRequestMethodName()
        {
            if ((HttpContext.Current != null) && (HttpContext.Current.Request != null) && (HttpContext.Current.Request.Url != null))
            {
                try
                {
                    var url = HttpContext.Current.Request.Url.PathAndQuery;
                    // For /svc/ES.svc/TM1Login?id=1 this keeps TM1Login?id=1, and the next step
                    // cuts the query to give TM1Login; any exception here yields an empty string.
                    url = url.Substring(url.LastIndexOf('/') + 1);

                    if (url.Contains('?'))
                        url = url.Substring(0, url.IndexOf('?'));

                    return url;
                }
                catch (Exception)
                { }
            }
            return "";
        }

        public static string[] QueryStringParamNamesGet()
        {
            OperationContext context = OperationContext.Current;
            if (context == null || context.IncomingMessageProperties == null ||
                context.IncomingMessageProperties.Via == null)
                return new string[] { };

            NameValueCollection collection = HttpUtility.ParseQueryString(context.IncomingMessageProperties.Via.Query);

            return collection.AllKeys;
        }

        public static object[] QueryStringParamValuesGet()
        {
            OperationContext context = OperationContext.Current;
            List<object> parameters = new List<object>();
            if (context != null && context.IncomingMessageProperties != null &&
                context.IncomingMessageProperties.Via != null)
            {
                NameValueCollection collection = HttpUtility.ParseQueryString(context.IncomingMessageProperties.Via.Query);

                // Values are flattened in key order with every value of a repeated key kept, so
                // ?a=1&a=2&b=3 gives values 1, 2, 3 while QueryStringParamNamesGet gives only a
                // and b; the two arrays line up by index only when no key repeats.
                parameters.AddRange(collection.AllKeys.SelectMany(collection.GetValues).Where(getValues => getValues != null));
            }
            return parameters.ToArray();
        }

        public static string GetEndpoint()
        {
            if ((OperationContext.Current != null) &&
            (OperationContext.Current.EndpointDispatcher != null) &&
            (OperationContext.Current.EndpointDispatcher.EndpointAddress != null) &&
            (OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri != null))
            {
                try
                {
                    var url = OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.PathAndQuery;
                    // An endpoint address ending in /Service.svc/json returns json.
                    return url.Substring(url.LastIndexOf('/') + 1);
                }
                catch (Exception)
                { }
            }
            return "";
        }
    }
}
