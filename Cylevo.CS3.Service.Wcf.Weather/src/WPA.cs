/*
 * An IWebProxy that reports each requested URI itself as the proxy and never bypasses it,
 * attaching network credentials created in the constructor.
 */
using System;
using System.Net;

namespace Cylevo.CS3.Service.Wcf.Weather
{
    public class WPA : IWebProxy
    {
        public ICredentials Credentials { get; set; }
        public Uri GetProxy(Uri destination)
        {
            return destination;
        }

        public bool IsBypassed(Uri host)
        {
            return false;
        }

        public WPA()
        {
            Credentials = new NetworkCredential("user_name", "password");
        }
    }
}
