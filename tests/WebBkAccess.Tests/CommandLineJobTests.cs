/*
 * Runs WebBkAccess.exe's command-line switches end to end. Each test gets a fresh WebBk with its
 * own run folder, local server and login token. A test seeds the server's JSON data where it needs
 * it and writes the input files that a switch reads under the run folder. It then runs the
 * executable and checks what it printed, the server's data files and what it left on disk. The
 * xUnit collection keeps these tests from running at the same time, and Dispose stops the server
 * and removes the run folder after each test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebBkAccess.Tests
{
    /// <summary>
    /// The command-line jobs, each run as the README says against the stand-in server.
    /// </summary>
    [Collection("WebBkAccess")]
    public class CommandLineJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own run folder,
        /// server and token.
        /// </summary>
        private readonly WebBk webBk = new WebBk();

        public void Dispose()
        {
            webBk.Dispose();
        }

        /// <summary>
        /// Looks up one record of the server's files.json by file_id; First throws when no record
        /// matches, which fails the test.
        /// </summary>
        private JObject File_(string fileId) => webBk.Data("files").Children<JObject>().First(f => (string)f["file_id"] == fileId);

        [Fact]
        public void CheckNetworkExitsZeroWhenTheCheckAddressAnswersAnd1223WhenItIsClosed()
        {
            // /ck against the configured server, which answers, must exit 0.
            Assert.Equal(0, webBk.Run("/ck").exitCode);

            // A port just released by FreePort normally has no listener, so the check address
            // refuses connections; the expected code is 1223 & 0xFF = 199, since 1223 = 4 × 256 +
            // 199.
            webBk.PointConfigAt("http://127.0.0.1:" + TestShared.TestEnvironment.FreePort());
            // 1223 is the exit code Program sets; a Linux process keeps its low 8 bits.
            Assert.Equal(1223 & 0xFF, webBk.Run("/ck").exitCode);
        }

        [Fact]
        public void DownloadPlanUnpacksThePlanIntoAsDataAndNoticesTheService()
        {
            // Seeding gives article A1, plan P1 and its data file F1, which /wd downloads.
            webBk.SeedPlanAndDeliverables();
            // The plan's details come from the server's own planinfo answer, so the plan_info.json
            // written next matches what the server holds.
            JToken info = webBk.Api("planinfo", new JObject { ["article_id"] = "A1", ["plan_id"] = "P1" })["body"];
            Directory.CreateDirectory(webBk.Path_("WORK_WEBBK"));
            // /wd reads its plan from WORK_WEBBK/plan_info.json; api_domain points it at the local
            // server.
            File.WriteAllText(webBk.Path_("WORK_WEBBK", "plan_info.json"), new JObject
            {
                ["gaiyou"] = new JObject
                {
                    ["api_domain"] = webBk.Server.BaseUrl, ["article_id"] = "A1", ["plan_id"] = "P1", ["plan_file"] = info["plan_file"],
                    ["plan_name"] = info["plan_name"], ["customer_name"] = info["customer_name"], ["ground_floor"] = info["ground_floor"], ["basement_floor"] = info["basement_floor"],
                },
            }.ToString());

            Assert.Equal("success", webBk.Run("/wd", "bearerToken=" + webBk.Token).output);

            // F1 is a zip holding AsData/cad_data.zip, which must land unchanged at
            // WORK_WEBBK/AsData/cad_data.zip with only the seeded GAIYOU entry.
            using (var zip = ZipFile.OpenRead(webBk.Path_("WORK_WEBBK", "AsData", "cad_data.zip")))
            {
                Assert.Equal("GAIYOU/gaiyou.dat", zip.Entries.Single().FullName);
            }
            // The download also posts a notice for the plan with the logged-in employee, E001 for
            // user1.
            JToken notice = webBk.Data("notices").Single();
            Assert.Equal(("P1", "E001"), ((string)notice["plan_id"], (string)notice["employee_id"]));
        }

        [Fact]
        public void UploadPlanSendsContentsAsDataThumbnailsAnd3DData()
        {
            webBk.SeedPlanAndDeliverables();
            string work = webBk.Path_("WORK_WEBBK");
            Directory.CreateDirectory(Path.Combine(work, "AsData"));
            File.WriteAllBytes(Path.Combine(work, "AsData", "cad_data.zip"), WebBk.Zip(("GAIYOU/gaiyou.dat", new byte[] { 1 })));
            File.WriteAllText(Path.Combine(work, "plan_info.json"), "{gaiyou:{api_domain:'" + webBk.Server.BaseUrl + "',article_id:'A1',plan_id:'P1',plan_file:'',plan_name:'',customer_name:'',ground_floor:'',basement_floor:''}}");
            // The contents file sits outside the work folder and is named in upload.txt by its
            // full path.
            string contents = webBk.Path_("見積書.pdf");
            File.WriteAllText(contents, "pdf");
            File.WriteAllText(Path.Combine(work, "upload.txt"), contents + "\r\n");
            File.WriteAllText(Path.Combine(work, "webbk_thmb.jpg"), "jpg");
            Directory.CreateDirectory(Path.Combine(work, "THUMB"));
            File.WriteAllText(Path.Combine(work, "THUMB", "1F.jpg"), "thumb");
            Directory.CreateDirectory(Path.Combine(work, "AS_OUTPUT", "3D_DATA"));
            File.WriteAllText(Path.Combine(work, "AS_OUTPUT", "3D_DATA", "正面.obj"), "obj");

            Assert.Equal("success", webBk.Run("/wu", "bearerToken=" + webBk.Token, "plan_id=P1").output);

            // Each record is reduced to "kind file_name cooperation" and sorted as strings, so
            // upload order doesn't matter and "107" sorts before "4". A missing cooperation field
            // gives the trailing space. Kind 0 見積書.pdf with cooperation 1 becomes "0 見積書.pdf 1".
            var files = webBk.Data("files").Children<JObject>().Where(f => (string)f["plan_id"] == "P1").ToList();
            Assert.Equal(new[] { "0 見積書.pdf 1", "1 AsData.zip ", "107 3DD.zip ", "4 webbk_thmb.jpg ", "7 THUMB.zip " },
                files.Select(f => $"{f["kind"]} {f["file_name"]} {f["cooperation"]}").OrderBy(s => s));
            // The kind 1 record's stored content is a zip that must carry the work folder's
            // cad_data.zip under AsData/.
            using (var zip = new ZipArchive(new MemoryStream(webBk.Content((string)files.First(f => (int)f["kind"] == 1)["file_id"]))))
            {
                Assert.Contains("AsData/cad_data.zip", zip.Entries.Select(e => e.FullName));
            }
        }

        [Fact]
        public void ExportPlanUnpacksEachTargetUnderThePlanFolderRoot()
        {
            webBk.SeedPlanAndDeliverables();
            // /ep reads the property area from EXES/SYSSETNG.INI, written in Shift_JIS; with
            // 物件領域=BUKKEN\ the asserts below expect exported plans under <root>/BUKKEN.
            File.WriteAllText(webBk.Path_("EXES", "SYSSETNG.INI"), "[ｼｽﾃﾑﾊﾟｽ]\r\n物件領域=BUKKEN\\\r\n", WebBk.ShiftJis);
            Directory.CreateDirectory(webBk.Path_("tmp"));
            // export_info.json goes into the tmp folder that Run hands the process as TMPDIR.
            File.WriteAllText(webBk.Path_("tmp", "export_info.json"), new JObject
            {
                ["api_domain"] = webBk.Server.BaseUrl, ["bearer_token"] = webBk.Token, ["select_destination"] = false, ["output_bs"] = true,
                ["targets"] = new JArray(new JObject { ["article_id"] = "A1", ["plan_id"] = "P1" }),
            }.ToString());

            // For one target the output is the progress text "message:1 / 1" followed directly by
            // success.
            Assert.Equal("message:1 / 1success", webBk.Run("/ep").output);

            // The folder names come from the seeded article name 鈴木様邸 and plan name 1階プラン, the
            // plan with a .cg suffix.
            string plan = webBk.Path_("BUKKEN", "鈴木様邸", "1階プラン.cg");
            Assert.True(File.Exists(Path.Combine(plan, "GAIYOU", "gaiyou.dat")));
            // WebBkAccess.json in the plan folder links it back to article A1 and plan P1.
            JObject linked = JObject.Parse(File.ReadAllText(Path.Combine(plan, "WebBkAccess.json")));
            Assert.Equal(("A1", "P1"), ((string)linked["article_id"], (string)linked["plan_id"]));
        }

        [Fact]
        public void BackupPlanCopiesNothingWhenThePropertyDatabaseTakesNoRecord()
        {
            // /bk registers the plan in D00_BUKKEN.mdb (OleDb) before it copies WORK; with no database, as here, nothing is copied.
            Directory.CreateDirectory(webBk.Path_("WORK_WEBBK"));
            File.WriteAllText(webBk.Path_("WORK_WEBBK", "plan_info.json"), "{gaiyou:{api_domain:'" + webBk.Server.BaseUrl + "',article_id:'A1',plan_id:'P1',plan_file:'',plan_name:'1階',customer_name:'鈴木',ground_floor:'1',basement_floor:'0'}}");
            Directory.CreateDirectory(webBk.Path_("WORK", "GAIYOU"));
            File.WriteAllText(webBk.Path_("WORK", "GAIYOU", "gaiyou.dat"), "plan");
            // CGBK/DATA exists but is empty, so any copy /bk made would show up here.
            Directory.CreateDirectory(webBk.Path_("CGBK", "DATA"));

            // /bk prints nothing, even when registration fails.
            Assert.Equal("", webBk.Run("/bk").output);

            Assert.Empty(Directory.GetFileSystemEntries(webBk.Path_("CGBK", "DATA")));
            // The failed registration is written to EXES/WebBkAccess.log.
            Assert.Contains("物件MDBへ登録失敗", File.ReadAllText(webBk.Path_("EXES", "WebBkAccess.log")));
        }

        [Fact]
        public void DownloadDeliverablesFetchesOneFileOrSeveralIntoThePath()
        {
            webBk.SeedPlanAndDeliverables();

            // One id in file_ids downloads that file into path; a comma-separated list fetches
            // each of them.
            Assert.Equal("success", webBk.Run("/dd", "bearerToken=" + webBk.Token, "path=" + webBk.Path_("one"), "file_ids=D1").output);
            Assert.Equal("success", webBk.Run("/dd", "bearerToken=" + webBk.Token, "path=" + webBk.Path_("two"), "file_ids=D1,D2").output);

            Assert.Equal("memo1", File.ReadAllText(webBk.Path_("one", "memo.txt")));
            // Both D1 and D2 land in "two" under their server file names.
            Assert.Equal(new[] { "memo.txt", "page.pdf" }, Directory.GetFiles(webBk.Path_("two")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("page2", File.ReadAllText(webBk.Path_("two", "page.pdf")));
            // The log must not carry the bearer token.
            Assert.DoesNotContain(webBk.Token, File.ReadAllText(webBk.Path_("EXES", "WebBkAccess.log")));
        }

        [Fact]
        public void UploadDeliverablesPacksZkmFolders()
        {
            webBk.SeedPlanAndDeliverables();
            // A folder whose name ends in .zkm is uploaded as one file: a zip of its contents,
            // with entry names relative to the folder.
            string zkm = Directory.CreateDirectory(webBk.Path_("図面.zkm")).FullName;
            File.WriteAllText(Path.Combine(zkm, "TosyoInfo.INI"), "t");
            File.WriteAllText(Path.Combine(zkm, "ZkmPageInfo.INI"), "z");
            File.WriteAllText(webBk.Path_("plan.pdf"), "pdf");

            // paths is "|"-separated; the zkm path is followed by a backslash and a double quote
            // before the separator.
            Assert.Equal("success", webBk.Run("/ud", "bearerToken=" + webBk.Token, "bukken_id=A1", "paths=" + zkm + "\\\"|" + webBk.Path_("plan.pdf")).output);

            // New uploads are the kind 0 records other than the seeded D1 and D2.
            var uploaded = webBk.Data("files").Children<JObject>().Where(f => (int)f["kind"] == 0 && (string)f["file_id"] != "D1" && (string)f["file_id"] != "D2").ToList();
            Assert.Equal(new[] { "plan.pdf", "図面.zkm" }, uploaded.Select(f => (string)f["file_name"]).OrderBy(n => n));
            using (var zip = new ZipArchive(new MemoryStream(webBk.Content((string)uploaded.First(f => (string)f["file_name"] == "図面.zkm")["file_id"]))))
            {
                Assert.Equal(new[] { "TosyoInfo.INI", "ZkmPageInfo.INI" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
        }

        [Fact]
        public void OverwriteDeliverableReplacesItsContent()
        {
            webBk.SeedPlanAndDeliverables();
            File.WriteAllText(webBk.Path_("memo.txt"), "second version");

            // /ow uploads the file at paths over the existing record D1.
            Assert.Equal("success", webBk.Run("/ow", "bearerToken=" + webBk.Token, "file_id=D1", "paths=" + webBk.Path_("memo.txt")).output);

            Assert.Equal("second version", Encoding.UTF8.GetString(webBk.Content("D1")));
            // The overwrite records the token's employee, E001, as updated_employee_id.
            Assert.Equal("E001", (string)File_("D1")["updated_employee_id"]);
        }

        [Fact]
        public void UpdateEditIdChangesTheEditorOfADeliverable()
        {
            webBk.SeedPlanAndDeliverables();

            // E002 is the second seeded account.
            Assert.Equal("success", webBk.Run("/ue", "bearerToken=" + webBk.Token, "file_id=D2", "edit_employee_id=E002").output);

            Assert.Equal("E002", (string)File_("D2")["edit_employee_id"]);
        }

        [Fact]
        public void OpenPrbFetchesTheFileAndHandsItToTheSystem()
        {
            webBk.SeedPlanAndDeliverables();
            // The system's opener here: it copies what it is handed to opened.txt.
            string opener = Path.Combine(Directory.CreateDirectory(webBk.Path_("bin")).FullName, "xdg-open");
            // Run puts <root>/bin first on PATH, so this script is found ahead of any system
            // xdg-open.
            File.WriteAllText(opener, "#!/bin/sh\ncp \"$1\" \"" + webBk.Path_("opened.txt") + "\"\n");
            // The script needs its execute bit before it can be started.
            System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();

            Assert.Equal("success", webBk.Run("/op", "bearerToken=" + webBk.Token, "file_id=D2").output);

            // opened.txt may appear after the run returns, so the test polls up to 50 × 100 ms,
            // about 5 seconds.
            for (int i = 0; i < 50 && !File.Exists(webBk.Path_("opened.txt")); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // D2's stored content is "page2".
            Assert.Equal("page2", File.ReadAllText(webBk.Path_("opened.txt")));
        }

        [Fact]
        public void ArgumentErrorsPrintFaild()
        {
            webBk.SeedPlanAndDeliverables();

            // Without bearerToken the run prints faild.
            Assert.Equal("faild", webBk.Run("/dd", "path=" + webBk.Path_("one"), "file_ids=D1").output);
            // Without file_ids it prints faild too, and the target path is never created.
            Assert.Equal("faild", webBk.Run("/dd", "bearerToken=" + webBk.Token, "path=" + webBk.Path_("one")).output);
            Assert.False(Directory.Exists(webBk.Path_("one")));
        }
    }
}
