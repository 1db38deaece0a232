/*
 * Client for the datasys REST API built on RestSharp: every call is a POST to
 * <domain>/rest/datasys/as/<name> carrying the bearer token, and replies are JSON objects whose
 * header.status must be SUCCESS. Login stores the token that all later requests send, so Login,
 * SetBearerToken or SetApiParameter must run first. Lookup methods go through TryPost and return
 * false on any failure, while upload, overwrite and open methods let exceptions reach the caller.
 * File downloads share Send with the JSON calls but read raw bytes and take the file name from the
 * response headers.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WebBkAccess
{
    /// <summary>
    /// Webサービス（&lt;api_domain&gt;/rest/datasys/as/&lt;API名&gt;）とのやり取り。
    /// 応答は {"header":{"status":"SUCCESS"},"body":…} の形式。
    /// api_domain を渡さない呼び出しは、SetApiParameter の値、なければ設定ファイルの ApiDomain を使う。
    /// </summary>
    internal class DataManagement
    {
        /// <summary>
        /// Default domain, read from app settings when the instance is created; SetApiParameter
        /// replaces it, and it is used whenever a call passes a null api_domain.
        /// </summary>
        private string api_domain = ConfigurationManager.AppSettings["ApiDomain"];
        /// <summary>
        /// Empty until Login or a setter runs, so earlier requests carry only "Bearer ".
        /// </summary>
        private string bearer_token = "";

        public void SetBearerToken(string token)
        {
            this.bearer_token = token;
        }

        public void SetApiParameter(string api_domain, string token)
        {
            this.api_domain = api_domain;
            this.bearer_token = token;
        }

        /// <summary>
        /// ログインする。成功した場合、以後の呼び出しは受け取ったトークンを使う。
        /// </summary>
        public bool Login(AuthInfo auth_info)
        {
            try
            {
                // Post throws on a transport failure or a non-SUCCESS header, which lands in the
                // catch and returns false.
                JObject json = Post("login", new { login_id = auth_info.id, password = auth_info.password }, null);
                // A missing body.token also throws here and counts as a failed login, leaving the
                // previous token unchanged.
                this.bearer_token = json["body"]["token"].ToString();
                Common.GetLogger().Trace("ログイン成功：{0}", auth_info.id);
                return true;
            }
            catch (Exception e)
            {
                Common.GetLogger().Warn("ログイン失敗：{0}", e.Message);
                return false;
            }
        }

        public bool GetArticle(out JObject jObject, string article_id)
        {
            return TryPost(out jObject, "article", new { article_id });
        }

        public bool GetPlan(out JObject jObject, string article_id, string plan_id)
        {
            return TryPost(out jObject, "plan", new { article_id, plan_id });
        }

        public bool GetPlanInfo(out JObject jObject, string article_id, string plan_id)
        {
            return TryPost(out jObject, "planinfo", new { article_id, plan_id });
        }

        /// <summary>
        /// アップロード先の施主一覧を取得する
        /// </summary>
        public bool GetArticleList(ref List<ArticleInfo> articleInfos)
        {
            JObject json;
            // Sends an empty JSON object as the request body.
            if (!TryPost(out json, "articlelist", new { }))
            {
                return false;
            }
            // Cleared only after a successful call, so on failure the caller's list keeps its
            // previous contents; the other list methods append instead.
            articleInfos.Clear();
            foreach (JToken article in json["body"])
            {
                articleInfos.Add(new ArticleInfo { id = article["article_id"].ToString(), name = article["article_name"].ToString() });
            }
            return true;
        }

        /// <summary>
        /// 使用量（GB）を取得する。取得できない場合は usagedata を変更しない。
        /// </summary>
        public bool Usagedata(ref Usagedata usagedata)
        {
            JObject json;
            if (!TryPost(out json, "usagedata", new { }))
            {
                return false;
            }
            JToken body = json["body"];
            // These reads run outside TryPost's catch, so a missing or non-numeric field throws to
            // the caller.
            usagedata.grade_limit = (double)body["grade_limit"];
            usagedata.used_plan_size = (double)body["used_plan_size"];
            usagedata.used_deliver_size = (double)body["used_deliver_size"];
            usagedata.used_customer_size = (double)body["used_customer_size"];
            usagedata.used_masters_size = (double)body["used_masters_size"];
            // Set last, only after every size has been read.
            usagedata.used_size_enabled = true;
            return true;
        }

        /// <summary>
        /// 物件に登録済みの成果物のファイル名一覧を取得する
        /// </summary>
        public bool GetDeliverableList(ref List<string> fileNames, string article_id)
        {
            JObject json;
            if (!TryPost(out json, "deliverablelist", new { article_id }))
            {
                return false;
            }
            // Appends without clearing, so calling twice with the same list duplicates the names.
            fileNames.AddRange(json["body"].Select(file => file["file_name"].ToString()));
            return true;
        }

        /// <summary>
        /// 成果物をアップロードする。cooperation はプラン連携（IxnerenDrive終了時）で送ったファイルの印。失敗時は例外。
        /// </summary>
        public void UploadDeliverableFile(string path, string article_id, string plan_id, string cooperation, string api_domain, string parent_folder_id)
        {
            Common.GetLogger().Trace("成果物アップロード：{0}", path);
            RestRequest request = NewRequest();
            request.AddParameter("article_id", article_id, ParameterType.GetOrPost);
            // Optional values are sent as empty strings instead of being omitted; article_id is
            // sent as given.
            request.AddParameter("plan_id", plan_id ?? "", ParameterType.GetOrPost);
            request.AddParameter("cooperation", cooperation ?? "", ParameterType.GetOrPost);
            request.AddParameter("parent_folder_id", parent_folder_id ?? "", ParameterType.GetOrPost);
            // Sent as multipart form data, with the MIME type taken from the file's extension.
            request.AddFile("Filedata", path, MimeExtensionHelper.GetMimeType(path));
            // Execute throws on transport errors and on a non-SUCCESS reply, and its result is not
            // otherwise used.
            Execute("deliverableupload", request, api_domain);
        }

        /// <summary>
        /// 成果物を1件、path のフォルダへダウンロードする
        /// </summary>
        public bool DownloadDeliverableSingleFile(string path, string file_id, string api_domain)
        {
            string file_name;
            // Download throws on failure, so this method either returns true or throws.
            byte[] data = Download(out file_name, "deliverabledownload", new { file_id }, api_domain);
            Directory.CreateDirectory(path);
            // The name comes from the server's Content-Disposition header with any directory part
            // removed, and an existing file of that name is overwritten.
            File.WriteAllBytes(Path.Combine(path, file_name), data);
            Common.GetLogger().Trace("成果物ダウンロード：{0}", file_name);
            return true;
        }

        /// <summary>
        /// 複数の成果物を一つのzipで受け取り、path のフォルダへ展開する
        /// </summary>
        public bool DownloadDeliverableFile(string path, List<string> file_ids, string api_domain)
        {
            string file_name;
            byte[] data = Download(out file_name, "deliverablesdownload", new { file_ids }, api_domain);
            // The zip is written to the shared temp folder under the server's name, replacing an
            // earlier file of that name; the method's result is whatever Decompress returns.
            string zip_path = Path.Combine(Common.GetAsCloudTempPath(), file_name);
            File.WriteAllBytes(zip_path, data);
            Directory.CreateDirectory(path);
            return Common.Decompress(path, zip_path);
        }

        /// <summary>
        /// 成果物の内容を path のファイルで置き換える。失敗時は例外。
        /// </summary>
        public void OverwriteDeliverableFile(string path, string file_id, string api_domain)
        {
            Common.GetLogger().Trace("成果物上書き：{0} → {1}", path, file_id);
            RestRequest request = NewRequest();
            request.AddParameter("file_id", file_id ?? "", ParameterType.GetOrPost);
            request.AddFile("Filedata", path, MimeExtensionHelper.GetMimeType(path));
            Execute("deliverableoverwrite", request, api_domain);
        }

        /// <summary>
        /// 成果物の編集者を変更する。失敗時は例外。
        /// </summary>
        public void UpdateEditId(string file_id, string employee_id, string api_domain)
        {
            Post("updateeditid", new { file_id, edit_employee_id = employee_id }, api_domain);
        }

        /// <summary>
        /// WEBテンプレートを一時フォルダへ取得し、関連付けられたアプリケーションで開く。失敗時は例外。
        /// </summary>
        public void OpenPrb(string file_id, string api_domain)
        {
            string file_name;
            byte[] data = Download(out file_name, "deliverabledownload", new { file_id }, api_domain);
            string path = Path.Combine(Common.GetAsCloudTempPath(), file_name);
            File.WriteAllBytes(path, data);
            Common.GetLogger().Trace("WEBテンプレートを開く：{0}", path);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono の ShellExecute は文書を関連付けで開けないので、Windows以外では xdg-open に渡す
                Process.Start("xdg-open", "\"" + path.Replace('\\', '/') + "\"");
            }
            else
            {
                // On Windows, Process.Start given a document path opens it with the application
                // associated with its extension.
                Process.Start(path);
            }
        }

        /// <summary>
        /// 圧縮済みのプランを施主（article_id、空なら article_name で新規作成）へアップロードする。
        /// plan_id を渡すとそのプランを更新する。アップロード先の施主IDを返す。失敗時は例外。
        /// </summary>
        public string UploadPlanFile(string zip_path, string article_id, string article_name, string plan_id, PlanInfo plan_info)
        {
            RestRequest request = NewRequest();
            request.AddParameter("article_id", article_id ?? "", ParameterType.GetOrPost);
            request.AddParameter("article_name", article_name ?? "", ParameterType.GetOrPost);
            request.AddParameter("plan_id", plan_id ?? "", ParameterType.GetOrPost);
            request.AddParameter("plan_name", plan_info.name, ParameterType.GetOrPost);
            request.AddParameter("ground_floor", plan_info.ground_floor, ParameterType.GetOrPost);
            request.AddParameter("basement_floor", plan_info.basement_floor, ParameterType.GetOrPost);
            request.AddParameter("memo01", plan_info.memo01, ParameterType.GetOrPost);
            request.AddParameter("memo02", plan_info.memo02, ParameterType.GetOrPost);
            request.AddFile("Filedata", zip_path, MimeExtensionHelper.GetMimeType(zip_path));
            // A null api_domain selects the instance's default domain; when article_id was empty,
            // the returned ID is that of the newly created client.
            return Execute("planupload", request, null)["body"]["article_id"].ToString();
        }

        /// <summary>
        /// Web上の物件・プランの一覧を取得する
        /// </summary>
        public bool GetPlanList(ref List<DmPlanInfo> planInfos)
        {
            JObject json;
            if (!TryPost(out json, "planlist", new { }))
            {
                return false;
            }
            // ToObject maps each body entry onto DmPlanInfo by property name, and the results are
            // appended to the caller's list.
            planInfos.AddRange(json["body"].ToObject<List<DmPlanInfo>>());
            return true;
        }

        /// <summary>
        /// プラン連携でアップロードされたファイルのうち、kind の種類のものの一覧を取得する
        /// </summary>
        public bool GetFileList(ref List<DmFileInfo> fileInfos, int kind)
        {
            JObject json;
            if (!TryPost(out json, "filelist", new { kind }))
            {
                return false;
            }
            fileInfos.AddRange(json["body"].ToObject<List<DmFileInfo>>());
            return true;
        }

        /// <summary>
        /// プラン連携でアップロードされたファイルを path へダウンロードする
        /// </summary>
        public bool DownloadFile(string path, string file_id)
        {
            try
            {
                string file_name;
                // Unlike the deliverable downloads, path is the full target file name and the
                // server's file name is ignored; any failure is logged as an error and returns
                // false.
                File.WriteAllBytes(path, Download(out file_name, "filedownload", new { file_id }, null));
                return true;
            }
            catch (Exception e)
            {
                Common.GetLogger().Error(e);
                return false;
            }
        }

        /// <summary>
        /// プランデータのフォルダを一時フォルダの zip_name に圧縮する
        /// </summary>
        public static bool CompressPlanFile(ref string zip_path, string plan_id, string zip_name)
        {
            // The zip has a fixed name in the temp folder, so an earlier file of that name is
            // deleted before compressing.
            zip_path = Path.Combine(Common.GetAsCloudTempPath(), zip_name);
            if (File.Exists(zip_path))
            {
                File.Delete(zip_path);
            }
            // Common.Compress reports success as 0; zip_path is set even when compression fails.
            return Common.Compress(zip_path, Common.GetPlanDataPath(plan_id), false) == 0;
        }

        public static class MimeExtensionHelper
        {
            public static string GetMimeType(string path)
            {
                // The lookup uses only the file name, so the result depends on the extension, not
                // on the content.
                return System.Web.MimeMapping.GetMimeMapping(Path.GetFileName(path));
            }
        }

        private bool TryPost(out JObject jObject, string name, object body)
        {
            try
            {
                // A null api_domain selects the instance's default domain.
                jObject = Post(name, body, null);
                return true;
            }
            catch (Exception e)
            {
                // Every exception becomes a logged warning and a false return with jObject set to
                // null, so callers must check the result before using it.
                Common.GetLogger().Warn("{0} の呼び出しに失敗しました：{1}", name, e.Message);
                jObject = null;
                return false;
            }
        }

        private JObject Post(string name, object body, string api_domain)
        {
            RestRequest request = NewRequest();
            // The body is serialised as JSON, e.g. GetPlan sends {"article_id":"…","plan_id":"…"}.
            request.RequestFormat = DataFormat.Json;
            request.AddJsonBody(body);
            return Execute(name, request, api_domain);
        }

        private RestRequest NewRequest()
        {
            RestRequest request = new RestRequest(Method.POST);
            // Added to every request, including file uploads and downloads.
            request.AddHeader("Authorization", "Bearer " + this.bearer_token);
            return request;
        }

        private IRestResponse Send(string name, RestRequest request, string api_domain)
        {
            // The endpoint is the domain with "rest/datasys/as" and the API name appended, e.g.
            // planlist becomes <domain>/rest/datasys/as/planlist.
            RestClientProxy client = new RestClientProxy(new Uri(api_domain ?? this.api_domain).Append("rest/datasys/as", name));
            client.Timeout = -1;
            Common.GetLogger().Trace(string.Format("API:{0}", client.BaseUrl));
            IRestResponse response = client.Execute(request);
            // Only transport failures are thrown here; HTTP error statuses are not checked, and
            // the body is judged by Check.
            if (response.ErrorException != null)
            {
                throw response.ErrorException;
            }
            return response;
        }

        private JObject Execute(string name, RestRequest request, string api_domain)
        {
            return Check(name, Send(name, request, api_domain));
        }

        private static JObject Check(string name, IRestResponse response)
        {
            // A body that is not JSON, such as an HTML error page, makes Parse throw.
            JObject json = JObject.Parse(response.Content);
            if (json["header"]["status"].ToString() != "SUCCESS")
            {
                // For example, a planlist reply with status "ERROR" and message "denied" throws
                // "planlist: denied".
                throw new InvalidOperationException(string.Format("{0}: {1}", name, json["header"]["message"]));
            }
            return json;
        }

        /// <summary>
        /// ファイルを受け取る。ファイル名は Content-Disposition の filename*（UTF-8）から取る。
        /// </summary>
        private byte[] Download(out string file_name, string name, object body, string api_domain)
        {
            RestRequest request = NewRequest();
            request.RequestFormat = DataFormat.Json;
            request.AddJsonBody(body);
            IRestResponse response = Send(name, request, api_domain);
            // A JSON content type means the server sent a status reply instead of a file. Check
            // throws when the status is not SUCCESS, and a SUCCESS reply continues to the header
            // parsing below.
            if (response.ContentType.StartsWith("application/json"))
            {
                // ファイルの代わりにエラーの応答が返った
                Check(name, response);
            }
            // First throws when the response has no Content-Disposition header.
            string disposition = response.Headers.First(h => h.Name == "Content-Disposition").Value.ToString();
            // Takes the text after the first '' in the header, unescapes it and keeps only the
            // final path segment, e.g. attachment; filename*=UTF-8''plan%20A.zip gives "plan
            // A.zip"; without '', IndexOf gives -1 and the text from index 1 is used.
            file_name = Path.GetFileName(Uri.UnescapeDataString(disposition.Substring(disposition.IndexOf("''") + 2)));
            // Returns the raw body bytes rather than the decoded text Content.
            return response.RawBytes;
        }
    }
}
