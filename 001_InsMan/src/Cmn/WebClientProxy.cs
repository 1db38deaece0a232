using System;
using System.Net;

namespace InsMan.Cmn
{
    /// <summary>
    /// システムのプロキシを通す WebClient(プロキシを通さない宛先へは直接)
    /// </summary>
    public class WebClientProxy : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(address);
            request.Proxy = proxyUri != address ? new WebProxy(proxyUri, false) : null;
            return request;
        }
    }
}
