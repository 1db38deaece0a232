// Stand-in, not the real service: the web service that WebBkAccess's api_domain names
// (<api_domain>/rest/datasys/as/<name>, answers {"header":{"status":...},"body":...}) and the
// network-check address that Proxy.NetCheckUrl names (a health check, not a licence request).
// It keeps accounts, tokens, articles (施主), plans, uploaded files, deliverables and download
// notices as JSON files and file bodies under <data folder>/webservice, and answers from them.
// Starting data may be put there by hand: accounts.json [{login_id, password, employee_id,
// employee_name}], articles.json, plans.json, usage.json {grade_limit, used_customer_size,
// used_masters_size} (GB).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class WebService
    {
        public const string CheckPath = "/WebLicense/WebLicense/CheckSqlServerRunning";
        private const string ApiPath = "/rest/datasys/as/";
        private const string FilePath = "/webfiles/";
        private const int DeliverableKind = 0;
        private const int PlanKind = 1;
        private static readonly object sync = new object();

        public static bool Handle(Server server, HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == CheckPath)
            {
                Server.WriteText(context, 200, "true");
                return true;
            }
            if (!path.StartsWith(ApiPath) && !path.StartsWith(FilePath))
            {
                return false;
            }
            lock (sync)
            {
                var service = new Service(server, context);
                if (path.StartsWith(FilePath))
                {
                    service.ServeLinkedFile(path.Substring(FilePath.Length));
                }
                else
                {
                    service.Call(path.Substring(ApiPath.Length));
                }
            }
            return true;
        }

        private class Service
        {
            private readonly Server server;
            private readonly HttpListenerContext context;
            private readonly Dictionary<string, string> form = new Dictionary<string, string>();
            private string uploadName;
            private byte[] uploadData;
            private JObject json = new JObject();
            private JObject employee;

            public Service(Server server, HttpListenerContext context)
            {
                this.server = server;
                this.context = context;
            }

            private string Dir(params string[] parts)
            {
                return server.DataPath(new[] { "webservice" }.Concat(parts).ToArray());
            }

            private JToken Load(string name, JToken empty)
            {
                string path = Dir(name + ".json");
                return File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : empty;
            }

            private JArray Load(string name)
            {
                return (JArray)Load(name, new JArray());
            }

            private void Save(string name, JToken value)
            {
                File.WriteAllText(Dir(name + ".json"), value.ToString());
            }

            private static string NewId(string prefix)
            {
                return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
            }

            private static string Now()
            {
                return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            }

            private string Arg(string name)
            {
                string value;
                if (form.TryGetValue(name, out value))
                {
                    return value;
                }
                return json[name]?.Type == JTokenType.Null ? "" : json[name]?.ToString() ?? "";
            }

            private void Ok(JToken body)
            {
                Server.WriteJson(context, new JObject { ["header"] = new JObject { ["status"] = "SUCCESS" }, ["body"] = body });
            }

            private void Fail(int status, string message)
            {
                Server.WriteJson(context, new JObject { ["header"] = new JObject { ["status"] = "ERROR", ["message"] = message } }, status);
            }

            private void SendFile(string name, byte[] data)
            {
                context.Response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(name));
                Server.WriteBytes(context, 200, "application/octet-stream", data);
            }

            public void Call(string name)
            {
                ReadRequest();
                if (name == "login")
                {
                    Login();
                    return;
                }
                string authorization = context.Request.Headers["Authorization"] ?? "";
                string token = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
                string employeeId = Load("tokens", new JObject())[token]?.ToString();
                employee = Load("accounts").Children<JObject>().FirstOrDefault(a => (string)a["employee_id"] == employeeId);
                if (token.Length == 0 || employee == null)
                {
                    Fail(401, "not logged in");
                    return;
                }
                switch (name)
                {
                    case "article": Article(); break;
                    case "articlelist": Ok(new JArray(Load("articles").Select(a => new JObject { ["article_id"] = a["article_id"], ["article_name"] = a["article_name"] }))); break;
                    case "plan": Plan(); break;
                    case "planinfo": PlanInfo(); break;
                    case "planlist": PlanList(); break;
                    case "planupload": PlanUpload(); break;
                    case "cooperationupload": CooperationUpload(); break;
                    case "noticedownload": NoticeDownload(); break;
                    case "filelist": Ok(new JArray(Files().Where(f => (int)f["kind"] == int.Parse(Arg("kind"))).Select(Public))); break;
                    case "filedownload": Download(f => (int)f["kind"] != DeliverableKind); break;
                    case "usagedata": Usage(); break;
                    case "deliverablelist": Ok(new JArray(Deliverables().Where(f => (string)f["article_id"] == Arg("article_id")).Select(Public))); break;
                    case "deliverableupload": DeliverableUpload(); break;
                    case "deliverabledownload": Download(f => (int)f["kind"] == DeliverableKind); break;
                    case "deliverablesdownload": DeliverablesDownload(); break;
                    case "deliverableoverwrite": DeliverableOverwrite(); break;
                    case "updateeditid": UpdateEditId(); break;
                    default: Fail(404, "no such API: " + name); break;
                }
            }

            private void ReadRequest()
            {
                string contentType = context.Request.ContentType ?? "";
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                if (contentType.StartsWith("multipart/form-data"))
                {
                    ReadMultipart(body, "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"'));
                }
                else if (body.Length > 0)
                {
                    json = JObject.Parse(Encoding.UTF8.GetString(body));
                }
            }

            private void ReadMultipart(byte[] body, string boundary)
            {
                byte[] mark = Encoding.ASCII.GetBytes("\r\n" + boundary);
                int start = IndexOf(body, Encoding.ASCII.GetBytes(boundary), 0);
                while (start >= 0)
                {
                    int headerStart = start + boundary.Length + 2;
                    int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                    if (headerEnd < 0)
                    {
                        break;
                    }
                    int end = IndexOf(body, mark, headerEnd + 4);
                    string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                    byte[] content = new byte[end - headerEnd - 4];
                    Array.Copy(body, headerEnd + 4, content, 0, content.Length);
                    string name = Attribute(headers, "name");
                    string fileName = Attribute(headers, "filename");
                    if (fileName != null)
                    {
                        uploadName = Path.GetFileName(fileName.Replace('\\', '/'));
                        uploadData = content;
                    }
                    else if (name != null)
                    {
                        form[name] = Encoding.UTF8.GetString(content);
                    }
                    start = end + 2;
                }
            }

            private static string Attribute(string headers, string name)
            {
                string key = " " + name + "=\"";
                int index = headers.IndexOf(key);
                return index < 0 ? null : headers.Substring(index + key.Length, headers.IndexOf('"', index + key.Length) - index - key.Length);
            }

            private static int IndexOf(byte[] data, byte[] pattern, int from)
            {
                for (int i = from; i <= data.Length - pattern.Length; i++)
                {
                    int j = 0;
                    while (j < pattern.Length && data[i + j] == pattern[j])
                    {
                        j++;
                    }
                    if (j == pattern.Length)
                    {
                        return i;
                    }
                }
                return -1;
            }

            private void Login()
            {
                JObject account = Load("accounts").Children<JObject>().FirstOrDefault(a =>
                    (string)a["login_id"] == Arg("login_id") && (string)a["password"] == Arg("password"));
                if (account == null)
                {
                    Fail(401, "login id or password is wrong");
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                JObject tokens = (JObject)Load("tokens", new JObject());
                tokens[token] = account["employee_id"];
                Save("tokens", tokens);
                Ok(new JObject { ["token"] = token });
            }

            private JObject FindArticle(string articleId)
            {
                return Load("articles").Children<JObject>().FirstOrDefault(a => (string)a["article_id"] == articleId);
            }

            private JObject FindPlan(JArray plans, string articleId, string planId)
            {
                return plans.Children<JObject>().FirstOrDefault(p => (string)p["article_id"] == articleId && (string)p["plan_id"] == planId);
            }

            private void Article()
            {
                JObject article = FindArticle(Arg("article_id"));
                if (article == null)
                {
                    Fail(404, "no such article");
                    return;
                }
                Ok(article);
            }

            private void Plan()
            {
                JObject plan = FindPlan(Load("plans"), Arg("article_id"), Arg("plan_id"));
                if (plan == null)
                {
                    Fail(404, "no such plan");
                    return;
                }
                Ok(plan);
            }

            /// <summary>
            /// What a plan's export needs; ground_floor stays empty until the plan has its data.
            /// </summary>
            private void PlanInfo()
            {
                JObject article = FindArticle(Arg("article_id"));
                JObject plan = FindPlan(Load("plans"), Arg("article_id"), Arg("plan_id"));
                if (article == null || plan == null)
                {
                    Fail(404, "no such plan");
                    return;
                }
                JObject file = Files().FirstOrDefault(f => (int)f["kind"] == PlanKind && (string)f["plan_id"] == (string)plan["plan_id"]);
                Ok(new JObject
                {
                    ["customer_name"] = article["article_name"],
                    ["plan_name"] = plan["plan_name"],
                    ["ground_floor"] = file == null ? "" : plan["ground_floor"],
                    ["basement_floor"] = plan["basement_floor"],
                    ["plan_file"] = file == null ? "" : server.BaseUrl + FilePath + file["file_id"] + "?key=" + file["key"],
                });
            }

            private void PlanList()
            {
                JArray articles = Load("articles");
                Ok(new JArray(Load("plans").Select(p => new JObject
                {
                    ["plan_id"] = p["plan_id"],
                    ["plan_name"] = p["plan_name"],
                    ["article_id"] = p["article_id"],
                    ["article_name"] = articles.FirstOrDefault(a => (string)a["article_id"] == (string)p["article_id"])?["article_name"],
                })));
            }

            /// <summary>
            /// A packed plan folder from WebBkAccess's plan upload: stored as that plan's AsData.zip
            /// (AsData\ holding cad_data.zip), to a new article when article_id is empty and to a new
            /// plan when plan_id names none of the article's plans.
            /// </summary>
            private void PlanUpload()
            {
                JArray articles = Load("articles");
                string articleId = Arg("article_id");
                if (articleId.Length == 0)
                {
                    articleId = NewId("A");
                    articles.Add(new JObject { ["article_id"] = articleId, ["article_name"] = Arg("article_name"), ["comment"] = "" });
                    Save("articles", articles);
                }
                else if (FindArticle(articleId) == null || uploadData == null)
                {
                    Fail(404, "no such article");
                    return;
                }
                JArray plans = Load("plans");
                JObject plan = FindPlan(plans, articleId, Arg("plan_id"));
                if (plan == null)
                {
                    plan = new JObject { ["article_id"] = articleId, ["plan_id"] = NewId("P") };
                    plans.Add(plan);
                }
                foreach (string key in new[] { "plan_name", "ground_floor", "basement_floor", "memo01", "memo02" })
                {
                    plan[key] = Arg(key);
                }
                Save("plans", plans);
                using (var memory = new MemoryStream())
                {
                    using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                    {
                        zip.CreateEntry("AsData/");
                        using (var stream = zip.CreateEntry("AsData/cad_data.zip").Open())
                        {
                            stream.Write(uploadData, 0, uploadData.Length);
                        }
                    }
                    StoreFile(articleId, (string)plan["plan_id"], PlanKind, "AsData.zip", memory.ToArray());
                }
                Ok(new JObject { ["article_id"] = articleId, ["plan_id"] = plan["plan_id"] });
            }

            private void CooperationUpload()
            {
                if (FindPlan(Load("plans"), Arg("article_id"), Arg("plan_id")) == null || uploadData == null)
                {
                    Fail(404, "no such plan");
                    return;
                }
                JObject file = StoreFile(Arg("article_id"), Arg("plan_id"), int.Parse(Arg("kind")), uploadName, uploadData);
                Ok(new JObject { ["file_id"] = file["file_id"] });
            }

            private void NoticeDownload()
            {
                if (FindPlan(Load("plans"), Arg("article_id"), Arg("plan_id")) == null)
                {
                    Fail(404, "no such plan");
                    return;
                }
                JArray notices = Load("notices");
                notices.Add(new JObject
                {
                    ["article_id"] = Arg("article_id"),
                    ["plan_id"] = Arg("plan_id"),
                    ["notice_type"] = Arg("notice_type"),
                    ["employee_id"] = employee["employee_id"],
                    ["noticed_at"] = Now(),
                });
                Save("notices", notices);
                Ok(new JObject());
            }

            private IEnumerable<JObject> Files()
            {
                return Load("files").Children<JObject>();
            }

            private IEnumerable<JObject> Deliverables()
            {
                return Files().Where(f => (int)f["kind"] == DeliverableKind);
            }

            /// <summary>
            /// A file's record without its download key.
            /// </summary>
            private static JObject Public(JObject file)
            {
                var copy = (JObject)file.DeepClone();
                copy.Remove("key");
                return copy;
            }

            /// <summary>
            /// Stores a file; a plan's upload of a kind replaces that plan's earlier one of that kind.
            /// </summary>
            private JObject StoreFile(string articleId, string planId, int kind, string name, byte[] data, JObject extra = null)
            {
                JArray files = Load("files");
                JObject file = kind == DeliverableKind ? null : files.Children<JObject>().FirstOrDefault(f =>
                    (int)f["kind"] == kind && (string)f["plan_id"] == planId && (string)f["article_id"] == articleId);
                if (file == null)
                {
                    file = new JObject
                    {
                        ["file_id"] = NewId("F"),
                        ["kind"] = kind,
                        ["article_id"] = articleId,
                        ["plan_id"] = planId,
                        ["created_at"] = Now(),
                        ["created_employee"] = employee["employee_name"],
                        ["created_employee_id"] = employee["employee_id"],
                        ["edit_employee_id"] = "",
                    };
                    files.Add(file);
                }
                file["file_name"] = name;
                file["key"] = Guid.NewGuid().ToString("N");
                if (extra != null)
                {
                    file.Merge(extra);
                }
                WriteContent(file, data);
                Save("files", files);
                return file;
            }

            private void WriteContent(JObject file, byte[] data)
            {
                File.WriteAllBytes(Dir("files", (string)file["file_id"]), data);
                file["file_size"] = data.Length;
                file["updated_at"] = Now();
                file["updated_employee"] = employee["employee_name"];
                file["updated_employee_id"] = employee["employee_id"];
            }

            private void Download(Func<JObject, bool> kind)
            {
                JObject file = Files().FirstOrDefault(f => (string)f["file_id"] == Arg("file_id") && kind(f));
                if (file == null)
                {
                    Fail(404, "no such file");
                    return;
                }
                SendFile((string)file["file_name"], File.ReadAllBytes(Dir("files", (string)file["file_id"])));
            }

            /// <summary>
            /// The plan_file address that planinfo hands out: no bearer token, the file's key instead.
            /// </summary>
            public void ServeLinkedFile(string fileId)
            {
                JObject file = Files().FirstOrDefault(f => (string)f["file_id"] == fileId && (string)f["key"] == context.Request.QueryString["key"]);
                if (file == null)
                {
                    Server.WriteText(context, 404, "not found");
                    return;
                }
                SendFile((string)file["file_name"], File.ReadAllBytes(Dir("files", fileId)));
            }

            private void Usage()
            {
                const double giga = 1024.0 * 1024 * 1024;
                JToken usage = Load("usage", new JObject());
                Ok(new JObject
                {
                    ["grade_limit"] = usage["grade_limit"] ?? 3.0,
                    ["used_plan_size"] = Files().Where(f => (int)f["kind"] != DeliverableKind).Sum(f => (long)f["file_size"]) / giga,
                    ["used_deliver_size"] = Deliverables().Sum(f => (long)f["file_size"]) / giga,
                    ["used_customer_size"] = usage["used_customer_size"] ?? 0.0,
                    ["used_masters_size"] = usage["used_masters_size"] ?? 0.0,
                });
            }

            private void DeliverableUpload()
            {
                if (FindArticle(Arg("article_id")) == null || uploadData == null)
                {
                    Fail(404, "no such article");
                    return;
                }
                JObject file = StoreFile(Arg("article_id"), Arg("plan_id"), DeliverableKind, uploadName, uploadData,
                    new JObject { ["cooperation"] = Arg("cooperation"), ["parent_folder_id"] = Arg("parent_folder_id") });
                Ok(new JObject { ["file_id"] = file["file_id"] });
            }

            private void DeliverablesDownload()
            {
                List<string> ids = json["file_ids"].Select(id => (string)id).ToList();
                List<JObject> files = Deliverables().Where(f => ids.Contains((string)f["file_id"])).ToList();
                if (files.Count != ids.Count)
                {
                    Fail(404, "no such file");
                    return;
                }
                using (var memory = new MemoryStream())
                {
                    using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                    {
                        foreach (JObject file in files)
                        {
                            using (var stream = zip.CreateEntry((string)file["file_name"]).Open())
                            {
                                byte[] data = File.ReadAllBytes(Dir("files", (string)file["file_id"]));
                                stream.Write(data, 0, data.Length);
                            }
                        }
                    }
                    SendFile("deliverables.zip", memory.ToArray());
                }
            }

            private void DeliverableOverwrite()
            {
                JArray files = Load("files");
                JObject file = files.Children<JObject>().FirstOrDefault(f => (string)f["file_id"] == Arg("file_id") && (int)f["kind"] == DeliverableKind);
                if (file == null || uploadData == null)
                {
                    Fail(404, "no such file");
                    return;
                }
                WriteContent(file, uploadData);
                Save("files", files);
                Ok(new JObject { ["file_id"] = file["file_id"] });
            }

            private void UpdateEditId()
            {
                JArray files = Load("files");
                JObject file = files.Children<JObject>().FirstOrDefault(f => (string)f["file_id"] == Arg("file_id") && (int)f["kind"] == DeliverableKind);
                string editor = Arg("edit_employee_id");
                if (file == null || (editor.Length > 0 && !Load("accounts").Any(a => (string)a["employee_id"] == editor)))
                {
                    Fail(404, "no such file or employee");
                    return;
                }
                file["edit_employee_id"] = editor;
                Save("files", files);
                Ok(new JObject { ["file_id"] = file["file_id"], ["edit_employee_id"] = editor });
            }
        }
    }
}
