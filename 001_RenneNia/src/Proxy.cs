/*
 * Holds a proxy host and port parsed from a URL. Enable becomes true only when the string is
 * non-empty and parses as a Uri; if parsing fails, all three properties keep their defaults.
 */
using System;

namespace RenneNia
{
    public class Proxy
    {
        public Proxy() { }

        public Proxy(string proxyUrl)
        {
            if (!String.IsNullOrEmpty(proxyUrl))
            {
                try
                {
                    Uri proxy = new Uri(proxyUrl);
                    Host = proxy.Host;
                    Port = proxy.Port;
                    Enable = true;
                } catch { }
            }
        }

        public string Host { get; set; }
        public int Port { get; set; }
        public bool Enable { get; set; }
    }
}
