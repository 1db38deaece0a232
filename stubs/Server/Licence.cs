// Stand-in for the licence server (WebLi) that InsMan.Cmn.Config.ServerApi(WebAPI.License) names
// (its LicenseServer setting, here http://127.0.0.1:<port>/WebLicense/WebLicense/). It refuses every
// licence request, so the licence checks stay in force: 403 with a JSON message naming the route.
// Other paths there (the web service's network check) are left to their own handler.
using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class Licence
    {
        private const string Prefix = "/WebLicense/WebLicense/";

        /// <summary>
        /// The licence routes: InsMan's LicenceCheck posts the account to License; WebLi's
        /// GetAllInfo and CallCheckSupportLicense (GarraTia) to GetAllInfo and CheckSupportLicense.
        /// </summary>
        private static readonly string[] Routes = { "License", "GetAllInfo", "CheckSupportLicense" };

        public static bool Handle(Server server, HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith(Prefix, StringComparison.Ordinal) || Array.IndexOf(Routes, path.Substring(Prefix.Length)) < 0)
            {
                return false;
            }
            Server.WriteJson(context, new JObject { ["result"] = false, ["message"] = "licence refused: " + path.Substring(Prefix.Length) }, 403);
            return true;
        }
    }
}
