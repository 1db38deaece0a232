/*
 * Checks whether the internet can be reached by downloading a configured URL through the system
 * proxy. When the proxy answers 407, it asks the user for credentials and retries with them. Check
 * is the entry point. On 407 it goes through AuthMessage, which builds the prompt from the
 * Proxy-Authenticate header, and then AuthenticateProxy, which shows ProxyLoginForm via
 * ShowLoginWindow and repeats the download with the entered credentials. The user name and
 * password live in static properties that other clients in the program also read, so a successful
 * login here is reused by later requests.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Forms;


namespace WebBkAccess
{
    /// <summary>
    /// WebClient subclass used for the connectivity downloads; it adds only the Method property.
    /// </summary>
    internal class AccessCheckClient : WebClient
    {
        /// <summary>
        /// This property is never read, so DownloadString still sends a normal
        /// GET.
        /// </summary>
        public string Method { get; set; } = "HEAD";

        public AccessCheckClient() : base()
        {
        }
    }

    public static class Proxy
    {
        /// <summary>
        /// プロキシのユーザー名
        /// </summary>
        public static string UserName { get; set; } = string.Empty;
        /// <summary>
        /// プロキシのパスワード
        /// </summary>
        public static string Password { get; set; } = string.Empty;

        /// <summary>
        /// ネットの接続確認用のUrl
        /// </summary>
        public static string NetCheckUrl { get; } = System.Configuration.ConfigurationManager.AppSettings["NetCheckUrl"] ?? "https://license.dalmelia.jp/WebLicense/WebLicense/CheckSqlServerRunning";



        /// <summary>
        /// ユーザー名等設定されているか
        /// </summary>
        /// <returns></returns>
        public static bool IsValid()
        {
            // Both values must be non-empty; callers use this to decide whether to attach
            // credentials to a proxy.
            return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// ネット接続確認
        /// </summary>
        /// <returns></returns>
        public static bool Check()
        {
            // Skips the request entirely when no network interface is up.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                Common.GetLogger().Warn("ネットワーク未接続");
                return false;
            }

            var uri = new Uri(NetCheckUrl);

            try
            {
                var wc = new AccessCheckClient();

                //プロキシの設定
                var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(uri);
                // GetProxy returns the destination URI itself when the system settings bypass the
                // proxy, so inequality means a proxy is configured.
                if (proxyUri != uri)
                {
                    Common.GetLogger().Trace("システムのプロキシ有り");
                    wc.Proxy = new WebProxy(proxyUri, false);
                }
                else
                {
                    Common.GetLogger().Trace("システムのプロキシ無し");
                    // A null proxy makes the client connect directly rather than fall back to a
                    // default proxy.
                    wc.Proxy = null;
                }

                Common.GetLogger().Trace($"{NetCheckUrl} へテスト接続");
                // The body is discarded; only whether the download succeeds decides the result.
                wc.DownloadString(uri);
            }
            catch (WebException ex)
            {
                // Only HTTP status errors carry a response. Timeouts, name-resolution and
                // connection failures fall through to the logged false below.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    Common.GetLogger().Warn("プロトコルエラー");

                    var response = ex.Response as HttpWebResponse;
                    if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        // On 407 the result of Check becomes the result of the login and retry.
                        string message = AuthMessage(response);
                        if (AuthenticateProxy(uri, message))
                        {
                            Common.GetLogger().Trace("プロキシの認証に成功しました");
                            return true;
                        }
                        Common.GetLogger().Trace("プロキシの認証に失敗しました");
                        return false;
                    }
                }

                Common.GetLogger().Warn($"WebException：{ex.ToString()}");
                return false;
            }
            catch (Exception ex)
            {
                Common.GetLogger().Warn($"Exception：{ex.ToString()}");
                // Non-web failures are also shown to the user, while web failures are only logged.
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// サーバーがレスポンスで返してきたAuthenticateヘッダーを整形してメッセージを返す。<br/>
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static string AuthMessage(HttpWebResponse response)
        {
            //プロキシ認証要求時のレスポンスの整形
            string msg = response.Headers[HttpResponseHeader.ProxyAuthenticate];
            // Lowercasing before the match lets "Basic Realm" match the pattern, but the realm
            // shown is lowercased too. For example, Basic realm="Proxy" yields "proxy". If no
            // realm is found, the whole lowercased header is shown instead.
            msg = msg.ToLower();
            var m = Regex.Match(msg, "basic realm=\\\"(?<area>.+)\\\"");//<area> はGroups["area"] に置き換えられる
            if (m != null)
            {
                var g = m.Groups["area"];
                if (g.Success)
                {
                    msg = g.Value;
                }
            }

            return $"サーバーではユーザー名とパスワードが必要です。\nサーバーからのメッセージ：{msg}";
        }

        /// <summary>
        /// サーバーからのメッセージを貰って、ログイン画面表示して、OKならtrueを返す
        /// </summary>
        /// <returns></returns>
        private static bool ShowLoginWindow(string loginFormMessage)
        {
            //サーバーのレスポンスを含んだメッセージをログインフォームに渡す
            var frm = new ProxyLoginForm()
            {
                Message = loginFormMessage,
                UserName = UserName,
                Password = Password,
            };


            //ログインフォームを開いて結果を得る
            //OKボタンならTrue，CancelならFalse
            if (frm.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            // The statics change only on OK, so Cancel keeps the earlier credentials.
            UserName = frm.UserName;
            Password = frm.Password;
            return true;
        }

        /// <summary>
        /// プロキシ認証ができならtrueを返す
        /// </summary>
        /// <param name="requestUri">取り出せるのはスキーマとポートとホスト</param>
        /// <param name="loginFormMessage">ログインフォームに渡すメッセージ</param>
        /// <returns></returns>
        private static bool AuthenticateProxy(Uri requestUri, string loginFormMessage)
        {
            //プロキシ認証情報の取得
            if (!ShowLoginWindow(loginFormMessage))
            {
                return false;
            }

            AccessCheckClient wc = new AccessCheckClient();

            // The proxy lookup is repeated so that credentials are attached only when a proxy is
            // actually in use.
            var proxyUri = WebRequest.GetSystemWebProxy().GetProxy(requestUri);
            if (proxyUri != requestUri)
            {
                wc.Proxy = new WebProxy(proxyUri, false)
                {
                    Credentials = new NetworkCredential(UserName, Password),
                };
            }
            else
            {
                wc.Proxy = null;
            }

            bool ret = false;
            try
            {
                // A failure, including another 407, makes the authentication fail: false is
                // returned.
                wc.DownloadString(requestUri);
                // Reached only when the retried download completes, which is the sole path to a
                // true result here.
                ret = true;
            }
            catch (Exception ex)
            {
                Common.GetLogger().Warn($"Exception：{ex.ToString()}");
            }

            return ret;
        }
    }
}
