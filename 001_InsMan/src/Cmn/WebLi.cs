using System.Net;
using Newtonsoft.Json;

namespace InsMan.Cmn
{
    /// <summary>
    /// ライセンスサーバー(Config.ServerApi(WebAPI.License))
    /// </summary>
    public static class WebLi
    {
        /// <summary>
        /// 確認できたライセンス
        /// </summary>
        public static LiInfo License { get; private set; }

        /// <summary>
        /// アカウントのライセンスを確認する。確認できないときは理由を message に
        /// </summary>
        public static bool CheckLicense(string mail, string password, out string message)
        {
            message = string.Empty;
            var web = new WebClientProxy { Encoding = System.Text.Encoding.UTF8 };
            web.Headers[HttpRequestHeader.ContentType] = "application/json";
            try
            {
                var license = JsonConvert.DeserializeObject<LiInfo>(web.UploadString(Config.ServerApi(WebAPI.License), Json.MakeLicensePostData(mail, password)));
                if (string.IsNullOrEmpty(license?.LicenseId))
                {
                    message = "ライセンスを確認できませんでした。";
                    return false;
                }
                License = license;
                Log.InstallStep("ライセンス確認：" + license.LicenseId);
                return true;
            }
            catch (WebException e)
            {
                message = "ライセンスを確認できませんでした：" + e.Message;
                Log.InstallStep(message);
                return false;
            }
            finally
            {
                web.Dispose();
            }
        }
    }
}
