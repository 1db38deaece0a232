/*
 * Builds the compact JSON bodies posted to the license and log servers, and reads the product
 * lists the server returns.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InsMan.Cmn
{
    public static class Json
    {
        public static string MakeRegistCompanyInfoPostData(string id, string password, string companyName)
        {
            // Formatting.None gives a single-line body with no indentation.
            return new JObject { ["id"] = id, ["password"] = password, ["companyName"] = companyName }.ToString(Formatting.None);
        }

        public static string MakeLicensePostData(string mail, string password)
        {
            return new JObject { ["mail"] = mail, ["password"] = password }.ToString(Formatting.None);
        }

        public static string MakeLogPostData(LogDataInfo logDataInfo, IEnumerable<string> steps)
        {
            // The JArray copies the steps when this call runs, so Log can clear its list right
            // after building the body.
            return new JObject
            {
                ["id"] = logDataInfo.Id,
                ["logType"] = logDataInfo.Type.ToString(),
                ["logEvent"] = LogEvent.STEP.ToString(),
                ["steps"] = new JArray(steps),
            }.ToString(Formatting.None);
        }

        /// <summary>
        /// サーバーの製品一覧(InstallProduct の配列)。読めなければ null
        /// </summary>
        public static List<InstallProduct> ToInstallProductList(string json)
        {
            try
            {
                // Malformed JSON gives null instead of throwing, and each caller decides the
                // fallback.
                return JsonConvert.DeserializeObject<List<InstallProduct>>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
