using System;

namespace ESResponses
{
    /// <summary>
    /// The addresses of the web service's endpoints, for the programs that call it.
    /// </summary>
    public static class ESWebEndpoint
    {
        /// <summary>
        /// The SOAP endpoint of a web service given by its site, its ESWeb.svc or the endpoint itself.
        /// </summary>
        public static string SoapUrl(string uri)
        {
            string url = (uri ?? "").Trim().TrimEnd('/');
            if (url.EndsWith("/soap", StringComparison.OrdinalIgnoreCase))
                return url;
            if (!url.EndsWith(".svc", StringComparison.OrdinalIgnoreCase))
                url += "/ESWeb.svc";
            return url + "/soap";
        }
    }
}
