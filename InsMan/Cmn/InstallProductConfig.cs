/*
 * Asks the server which installed data has updates by posting the installed list as JSON and
 * returning the raw JSON reply.
 */
using System.Collections.Generic;
using System.Net;

namespace InsMan.Cmn
{
    public class InstallProductConfig
    {
        /// <summary>
        /// インストール済みのデータの更新情報(InstallProduct の配列の JSON)。取れなければ空
        /// </summary>
        public string DownloadUpdateConfig(List<InstallProduct> installedProductList)
        {
            try
            {
                using (var web = new WebClientProxy { Encoding = System.Text.Encoding.UTF8 })
                {
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // UploadString sends a POST. The reply is returned unparsed, and a network
                    // failure gives an empty string.
                    return web.UploadString(Config.ServerApi(WebAPI.Update), Newtonsoft.Json.JsonConvert.SerializeObject(installedProductList));
                }
            }
            catch (WebException e)
            {
                Log.InstallStep("更新情報の取得失敗：" + e.Message);
                return string.Empty;
            }
        }
    }
}
