/*
 * The web client used for every server call here. It sets each request's proxy from the system
 * settings and attaches the proxy login only when a proxy is actually used.
 */
using System;
using System.Net;

namespace InsMan.Cmn
{
    /// <summary>
    /// システムのプロキシを通す WebClient(プロキシを通さない宛先へは直接)。プロキシのログイン(WebBkAccess.Proxy)があれば付ける
    /// </summary>
    public class WebClientProxy : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // GetProxy returns the address itself when the system bypasses the proxy for it, which
            // leaves Proxy null so the request connects directly.
            var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(address);
            // The false argument means local addresses are not bypassed by this proxy object.
            request.Proxy = proxyUri != address ? new WebProxy(proxyUri, false) : null;
            if (request.Proxy != null && WebBkAccess.Proxy.IsValid())
            {
                request.Proxy.Credentials = new NetworkCredential(WebBkAccess.Proxy.UserName, WebBkAccess.Proxy.Password);
            }
            return request;
        }
    }
}
