/*
 * Tests whether the license server answers at all.
 */
using System.Net;

namespace InsMan.Cmn
{
    public static class NetWork
    {
        /// <summary>
        /// ライセンスサーバー(WebLi)に届くか。答えがあれば(エラーの答えでも)届いている
        /// </summary>
        public static bool CheckWebliServer()
        {
            try
            {
                using (var web = new WebClientProxy())
                {
                    _ = web.DownloadString(Config.LicenseServer);
                }
                return true;
            }
            catch (WebException e)
            {
                Log.InstallStep("ライセンスサーバーへの接続確認：" + e.Message);
                // An HTTP error status still carries a Response and counts as reachable. Name
                // lookup or connection failures have no Response and give false.
                return e.Response != null;
            }
        }
    }
}
