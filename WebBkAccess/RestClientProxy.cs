/*
 * Creates a RestSharp client that routes through the system proxy for its base address. When Proxy
 * holds both a user name and a password, those credentials are attached. The two constructors do
 * the same for a string or a Uri.
 */
using RestSharp;
using System;
using System.Net;

namespace WebBkAccess
{
    internal class RestClientProxy : RestClient
    {
        public RestClientProxy(string address) : base(address)
        {
            var uri = new Uri(address);
            Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(uri);
            // Equal URIs mean the system bypasses the proxy for this address; a null Proxy then
            // makes the client connect directly.
            if (proxyUri != uri)
            {
                Proxy = new WebProxy(proxyUri, false);

                if (WebBkAccess.Proxy.IsValid())
                {
                    Proxy.Credentials = new NetworkCredential(WebBkAccess.Proxy.UserName, WebBkAccess.Proxy.Password);
                }

            }
            else
            {
                Proxy = null;
            }
        }


        public RestClientProxy(Uri address) : base(address)
        {
            Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(address);
            if (proxyUri != address)
            {
                Proxy = new WebProxy(proxyUri, false);

                if (WebBkAccess.Proxy.IsValid())
                {
                    Proxy.Credentials = new NetworkCredential(WebBkAccess.Proxy.UserName, WebBkAccess.Proxy.Password);
                }
            }
            else
            {
                Proxy = null;
            }
        }
    }
}
