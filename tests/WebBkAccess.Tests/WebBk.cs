/*
 * Sets up one isolated run of WebBkAccess.exe for each test. The constructor seeds the server's
 * accounts, starts the server, copies the built output into <root>/EXES, repoints the copied
 * config at the server and logs in as user1 for the token. Tests then seed or read the server's
 * JSON data files directly on disk, call its REST API with Api, and start the executable with Run.
 * Dispose stops the server and deletes the whole run folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using StubServer;
using TestShared;
using Xunit;

namespace WebBkAccess.Tests
{
    /// <summary>
    /// Runs of WebBkAccess.exe (one at a time: it holds a named mutex) and the tests that share its
    /// temporary folders.
    /// </summary>
    [CollectionDefinition("WebBkAccess")]
    public class WebBkCollection
    {
    }

    /// <summary>
    /// The stand-in server on a free loopback port with a data folder of its own (one account,
    /// user1/pass1), and a run folder laid out as Common derives it: &lt;root&gt;/EXES/WebBkAccess.exe
    /// with its config pointed at the server.
    /// </summary>
    internal sealed class WebBk : IDisposable
    {
        /// <summary>
        /// Used for files the tests write in Shift_JIS: SYSSETNG.INI and the seeded gaiyou.dat.
        /// </summary>
        public static readonly Encoding ShiftJis = Encoding.GetEncoding("Shift_JIS");
        public readonly string Root = TestEnvironment.NewFolder();
        public readonly Server Server;
        public string Token { get; }

        public WebBk()
        {
            // The server keeps its data under <root>/server, so deleting Root in Dispose removes
            // it too.
            Server = new Server(Path.Combine(Root, "server"), TestEnvironment.FreePort());
            // Two accounts, E001 and E002, so a test can assign a deliverable to another employee.
            WriteData("accounts", "[{login_id:'user1',password:'pass1',employee_id:'E001',employee_name:'山田'},{login_id:'user2',password:'pass2',employee_id:'E002',employee_name:'佐藤'}]");
            Server.Start();
            // The output folder comes from an AssemblyMetadata attribute keyed WebBkAccessOutput;
            // First throws if it is absent.
            string output = typeof(WebBk).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "WebBkAccessOutput").Value;
            Directory.CreateDirectory(Path.Combine(Root, "EXES"));
            // Only top-level files are copied, not subfolders.
            foreach (string file in Directory.GetFiles(output))
            {
                File.Copy(file, Path.Combine(Root, "EXES", Path.GetFileName(file)));
            }
            // Runs after the copy, since it edits the copied config.
            PointConfigAt(Server.BaseUrl);
            // Token is still null here, so this login request goes out with a bare "Bearer "
            // header.
            Token = (string)Api("login", new JObject { ["login_id"] = "user1", ["password"] = "pass1" })["body"]["token"];
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Joins Root with the parts: Path_("EXES", "SYSSETNG.INI") gives
        /// &lt;root&gt;/EXES/SYSSETNG.INI.
        /// </summary>
        public string Path_(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

        public void PointConfigAt(string baseUrl)
        {
            string config = Path_("EXES", "WebBkAccess.exe.config");
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config), "http://127\\.0\\.0\\.1:\\d+", baseUrl));
        }

        public void WriteData(string name, string json)
        {
            // Parsing first rejects malformed JSON and writes the callers' single-quoted form out
            // as standard JSON.
            File.WriteAllText(Server.DataPath("webservice", name + ".json"), JToken.Parse(json).ToString());
        }

        public JArray Data(string name)
        {
            string path = Server.DataPath("webservice", name + ".json");
            // A data file the server has not written yet reads as an empty array.
            return File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
        }

        public byte[] Content(string fileId) => File.ReadAllBytes(Server.DataPath("webservice", "files", fileId));

        public JObject Api(string name, JObject body)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UploadString POSTs by default; the reply is parsed whole, and callers read its
                // "body" member.
                return JObject.Parse(client.UploadString(Server.BaseUrl + "/rest/datasys/as/" + name, body.ToString()));
            }
        }

        /// <summary>
        /// Article A1 (鈴木様邸) with plan P1 (1階プラン) and its data F1 (AsData\cad_data.zip holding
        /// GAIYOU\gaiyou.dat), and the deliverables D1 (memo.txt) and D2 (page.pdf).
        /// </summary>
        public void SeedPlanAndDeliverables()
        {
            WriteData("articles", "[{article_id:'A1',article_name:'鈴木様邸',comment:'南向き'}]");
            WriteData("plans", "[{article_id:'A1',plan_id:'P1',plan_name:'1階プラン',memo01:'m1',memo02:'m2',ground_floor:'2',basement_floor:'0'}]");
            WriteData("files", "[{file_id:'F1',kind:1,article_id:'A1',plan_id:'P1',file_name:'AsData.zip',key:'k1',file_size:1}," +
                "{file_id:'D1',kind:0,article_id:'A1',plan_id:'',file_name:'memo.txt',key:'k2',file_size:5,edit_employee_id:''}," +
                "{file_id:'D2',kind:0,article_id:'A1',plan_id:'',file_name:'page.pdf',key:'k3',file_size:5,edit_employee_id:''}]");
            // F1 is a zip with an AsData/ folder entry holding cad_data.zip, itself a zip of the
            // Shift_JIS gaiyou.dat.
            File.WriteAllBytes(Server.DataPath("webservice", "files", "F1"), Zip(("AsData/", null), ("AsData/cad_data.zip", Zip(("GAIYOU/gaiyou.dat", ShiftJis.GetBytes("[物件概要定義]\r\n階数=2,0,0\r\n"))))));
            File.WriteAllText(Server.DataPath("webservice", "files", "D1"), "memo1");
            File.WriteAllText(Server.DataPath("webservice", "files", "D2"), "page2");
        }

        public static byte[] Zip(params (string name, byte[] data)[] entries)
        {
            using (var memory = new MemoryStream())
            {
                // leaveOpen keeps memory readable after the archive is disposed; disposing writes
                // the central directory, so ToArray must come after it.
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach (var (name, data) in entries)
                    {
                        using (var stream = zip.CreateEntry(name).Open())
                        {
                            // A null data writes zero bytes, giving an empty entry such as a
                            // folder name ending in "/".
                            stream.Write(data ?? new byte[0], 0, data?.Length ?? 0);
                        }
                    }
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// MONO_IOMAP=all mono &lt;root&gt;/EXES/WebBkAccess.exe args (under the test run's Xvfb), with the
        /// local application data and temp folders inside the run folder. Returns what it printed
        /// and its exit code.
        /// </summary>
        public (string output, int exitCode) Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so a path with spaces stays one argument.
            var info = new ProcessStartInfo("mono", "\"" + Path_("EXES", "WebBkAccess.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = new UTF8Encoding(false),
                WorkingDirectory = Path_("EXES"),
            };
            // MONO_IOMAP=all makes Mono map Windows-style paths, with backslashes and any letter
            // case, onto the Linux file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Local application data and temp files stay inside the run folder, where tests can
            // place files such as export_info.json.
            info.EnvironmentVariables["XDG_DATA_HOME"] = Directory.CreateDirectory(Path_("home")).FullName;
            info.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path_("tmp")).FullName;
            // Putting <root>/bin first lets a test supply its own commands ahead of the system's.
            info.EnvironmentVariables["PATH"] = Directory.CreateDirectory(Path_("bin")).FullName + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(info))
            {
                // Reading all output before waiting keeps a full pipe buffer from stalling the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                // A run still going after 120 seconds fails the test.
                Assert.True(process.WaitForExit(120000), "WebBkAccess.exe did not end");
                return (output, process.ExitCode);
            }
        }
    }
}
