// Stand-in for the installer data server that InsMan.Cmn.Config.ServerApi names (its InstallerServer
// setting, here http://127.0.0.1:<port>/installer/). Kept under <data folder>/installer:
// Maintenance and PRInfo (JSON) and Module/<name> (data archives) answer GET with what a PUT left
// there (404 while nothing was put); AsCloudRegistCompanyInfo keeps
// each company registration (PUT JSON) by id; Log appends each log post (POST JSON). GarraTia's routes:
// Update keeps the update list (PUT, an InstallProduct array) and answers a POST of the installed
// products with the entries of their dataIds; NewFeatureNotes (JSON) and ImageFile/<product>/<ver>/<file>
// answer GET with what a PUT left (404 while nothing was put).
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class InstallerData
    {
        private const string Prefix = "/installer/";

        public static bool Handle(Server server, HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return false;
            }
            var route = Uri.UnescapeDataString(path.Substring(Prefix.Length));
            var method = context.Request.HttpMethod;

            if (route == "AsCloudRegistCompanyInfo" && method == "PUT")
            {
                var posted = JObject.Parse(Server.ReadText(context));
                var company = new JObject { ["id"] = posted["id"], ["companyName"] = posted["companyName"] };
                File.WriteAllText(server.DataPath("installer", "company", Path.GetFileName((string)posted["id"]) + ".json"), company.ToString());
                Server.WriteJson(context, company);
                return true;
            }
            if (route == "Log" && method == "POST")
            {
                var log = JObject.Parse(Server.ReadText(context)).ToString(Formatting.None);
                File.AppendAllText(server.DataPath("installer", "Log.txt"), log + "\n");
                Server.WriteJson(context, new JObject { ["result"] = true });
                return true;
            }

            if (route == "Update" && method == "POST")
            {
                var installedIds = JArray.Parse(Server.ReadText(context)).Select(product => (int)product["dataId"]).ToList();
                var updateFile = server.DataPath("installer", "Update.json");
                var updates = File.Exists(updateFile) ? JArray.Parse(File.ReadAllText(updateFile)) : new JArray();
                Server.WriteJson(context, new JArray(updates.Where(product => installedIds.Contains((int)product["dataId"]))));
                return true;
            }

            string file;
            if (route == "Maintenance" || route == "PRInfo" || route == "Update" || route == "NewFeatureNotes")
            {
                file = server.DataPath("installer", route + ".json");
            }
            else if (route.StartsWith("Module/", StringComparison.Ordinal))
            {
                file = server.DataPath("installer", "Module", Path.GetFileName(route));
            }
            else if (route.StartsWith("ImageFile/", StringComparison.Ordinal))
            {
                file = server.DataPath(new[] { "installer" }.Concat(route.Split('/').Select(Path.GetFileName)).ToArray());
            }
            else
            {
                return false;
            }

            if (method == "PUT")
            {
                using (var stream = File.Create(file))
                {
                    context.Request.InputStream.CopyTo(stream);
                }
                Server.WriteJson(context, new JObject { ["result"] = true });
            }
            else if (File.Exists(file))
            {
                Server.WriteBytes(context, 200, file.EndsWith(".json", StringComparison.Ordinal) ? "application/json; charset=utf-8" : "application/octet-stream", File.ReadAllBytes(file));
            }
            else
            {
                Server.WriteText(context, 404, "no module " + Path.GetFileName(route));
            }
            return true;
        }
    }
}
