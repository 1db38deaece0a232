/*
 * Talks to the license server. CheckLicense verifies an account and keeps the result in License,
 * and the account stored through CPUInfo is read back for later calls. Every request is a JSON
 * POST through WebClientProxy, and network failures are logged and reported by the return value
 * rather than thrown.
 */
using System.Collections.Generic;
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
            try
            {
                var license = JsonConvert.DeserializeObject<LiInfo>(Post(Config.ServerApi(WebAPI.License), Json.MakeLicensePostData(mail, password)));
                // A null reply, or one without LicenseId, counts as a failure and leaves License
                // unchanged.
                if (string.IsNullOrEmpty(license?.LicenseId))
                {
                    message = "ライセンスを確認できませんでした。";
                    return false;
                }
                // License is set only here, so a failed check keeps any earlier license.
                License = license;
                Log.InstallStep("ライセンス確認：" + license.LicenseId);
                return true;
            }
            catch (WebException e)
            {
                // Only network errors are caught here; the message includes the error text and is
                // also logged.
                message = "ライセンスを確認できませんでした：" + e.Message;
                Log.InstallStep(message);
                return false;
            }
        }

        /// <summary>
        /// インストーラーのライセンス確認で保存したアカウント(CPUInfo)。key はそのライセンスID
        /// </summary>
        public static bool LoadLoginUserInfo(out string email, out string password, out string key)
        {
            CPUInfo.Load(out _, out key, out email, out _, out password);
            // Both values come back empty when the CpuInfo key is missing, so a missing key gives
            // false.
            return email != string.Empty && password != string.Empty;
        }

        public static bool LoginUserInfoExists()
        {
            return LoadLoginUserInfo(out _, out _, out _);
        }

        /// <summary>
        /// アカウントのライセンスすべて。取れなければ null
        /// </summary>
        public static List<LiInfo> GetAllInfo(string email, string password)
        {
            try
            {
                // The path is built with nameof, so renaming this method changes the URL it posts
                // to.
                return JsonConvert.DeserializeObject<List<LiInfo>>(Post(Config.LicenseServer + nameof(GetAllInfo), Json.MakeLicensePostData(email, password)));
            }
            catch (WebException e)
            {
                Log.InstallStep("ライセンス情報の取得失敗：" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// サポートのページ url をアカウントのサポートライセンスで開くアドレスを text に。確認できなければ text は url のまま
        /// </summary>
        public static bool CallCheckSupportLicense(string url, out string text)
        {
            text = url;
            if (LoadLoginUserInfo(out var email, out var password, out _) == false)
            {
                return false;
            }
            try
            {
                // Reuses the account body and adds a url field, giving an object with mail,
                // password and url.
                var postData = Newtonsoft.Json.Linq.JObject.Parse(Json.MakeLicensePostData(email, password));
                postData["url"] = url;
                // On success, text holds the server's reply rather than the url.
                text = Post(Config.LicenseServer + "CheckSupportLicense", postData.ToString(Formatting.None));
                return true;
            }
            catch (WebException e)
            {
                Log.InstallStep("サポートライセンスの確認失敗：" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// ライセンスサーバーの address へ JSON を送り、答えを返す
        /// </summary>
        private static string Post(string address, string postData)
        {
            using (var web = new WebClientProxy { Encoding = System.Text.Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UploadString posts the body as UTF-8 and throws WebException on failure, which
                // each caller catches.
                return web.UploadString(address, postData);
            }
        }
    }
}
