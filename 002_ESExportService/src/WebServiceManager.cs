using System;
using System.ServiceModel;
using ESObjects;
using ESExportService.ServiceReference1;

namespace ESExportService
{
    /// <summary>
    /// The agent's calls to a web service, over its SOAP endpoint (ESWeb.svc/soap).
    /// </summary>
    public class WebServiceManager
    {
        private readonly ESWebClient _client;

        public WebServiceManager(string uri, bool integrated)
        {
            URL = MakeUrl(uri);
            var binding = new BasicHttpBinding
            {
                AllowCookies = true,
                MaxReceivedMessageSize = int.MaxValue
            };
            if (integrated)
            {
                binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            }
            _client = new ESWebClient(binding, new EndpointAddress(URL));
        }

        public string URL { get; private set; }

        /// <summary>
        /// The SOAP endpoint of a web service given by its site, its ESWeb.svc or the endpoint itself.
        /// </summary>
        public static string MakeUrl(string uri)
        {
            return ESResponses.ESWebEndpoint.SoapUrl(uri);
        }

        /// <summary>
        /// The views published for export; an error the service answers with is thrown.
        /// </summary>
        public ESViewDefn[] ViewDefnListGet()
        {
            var response = _client.TM1ConnectViewDefnListGet();
            if (response.ErrorInfo != null && !response.ErrorInfo.Success)
                throw new Exception(response.ErrorInfo.Message);
            return response.Results;
        }

        /// <summary>
        /// Reports an export's status; an error the service answers with is logged, and the export
        /// goes on.
        /// </summary>
        public void ViewDefnUpdate(ESViewDefn viewDefn)
        {
            ESError error = _client.TM1ViewDefnUpdate(viewDefn).ErrorInfo;
            if (error != null && !error.Success)
                ESManager.ESTraceLog.AddItem("Unable to update view [" + viewDefn.GetMethodName() + "]: " + error.Message, System.Diagnostics.EventLogEntryType.Warning);
        }
    }
}
