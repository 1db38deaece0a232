/*
 * Runs the application's own classes inside the test process against the WebBk fake service. Each
 * test gets a fresh WebBk that Dispose releases, and the shared collection keeps these tests from
 * running in parallel with the other tests in it. Helpers supply a DataManagement that already
 * holds the fake's token, build folders from name and text pairs, and record progress reports. The
 * tests cover archive packing and unpacking, login, packing and then uploading plans to the chosen
 * articles, restoring 3D file names on download, and the upload and export forms, whose private
 * members are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebBkAccess.Tests
{
    /// <summary>
    /// WebBkAccess's own classes called in this process (under MONO_IOMAP, see test.runsettings)
    /// where a job's step needs no person: the archive calls, login, the plan upload after its
    /// packing, and the 3D data fetch of the 他物件配置 form.
    /// </summary>
    [Collection("WebBkAccess")]
    public class InProcessTests : IDisposable
    {
        /// <summary>
        /// A field initializer, so xUnit's new instance per test gives every test its own server
        /// and folders.
        /// </summary>
        private readonly WebBk webBk = new WebBk();

        public void Dispose()
        {
            webBk.Dispose();
        }

        /// <summary>
        /// Adds each report at once on the calling thread, unlike Progress&lt;T&gt;, which posts
        /// through the synchronization context. Items.Last() is therefore the final report as soon
        /// as Run returns.
        /// </summary>
        private class Reports<T> : IProgress<T>
        {
            public readonly List<T> Items = new List<T>();

            public void Report(T value)
            {
                Items.Add(value);
            }
        }

        private DataManagement LoggedIn()
        {
            // Skips Login by handing over the fake server's token directly, so tests that use it
            // depend only on the calls they exercise.
            var management = new DataManagement();
            management.SetApiParameter(webBk.Server.BaseUrl, webBk.Token);
            return management;
        }

        private string MakeFolder(string path, params (string name, string text)[] files)
        {
            foreach (var (name, text) in files)
            {
                // Names may contain '/', so each file's parent folder is created first. Returning
                // the path lets a caller build the folder and keep its path in one expression.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, name)));
                File.WriteAllText(Path.Combine(path, name), text);
            }
            return path;
        }

        [Fact]
        public void CommonUnpacksOnlyTheChosenEntriesInsideTheOutputFolder()
        {
            string plan = MakeFolder(webBk.Path_("plan"), ("GAIYOU/gaiyou.dat", "g"), ("a.txt", "a"), ("PLAN/gaiyou.dat", "p"));
            string zip = webBk.Path_("plan.zip");

            // Compress returns 0 on success.
            Assert.Equal(0, Common.Compress(zip, plan, false));

            string output = webBk.Path_("out");
            // The filter sees entry names with backslash separators, so only GAIYOU\gaiyou.dat
            // passes and a.txt is not written.
            Assert.True(Common.Decompress(output, zip, name => name == "GAIYOU\\gaiyou.dat"));
            Assert.Equal("g", File.ReadAllText(Path.Combine(output, "GAIYOU", "gaiyou.dat")));
            Assert.False(File.Exists(Path.Combine(output, "a.txt")));

            // Files of the same name in two folders each keep their own content.
            Assert.True(Common.Decompress(webBk.Path_("all"), zip));
            // Two entries named gaiyou.dat in different folders each keep their own content, g and
            // p.
            Assert.Equal(("g", "p"), (File.ReadAllText(webBk.Path_("all", "GAIYOU", "gaiyou.dat")), File.ReadAllText(webBk.Path_("all", "PLAN", "gaiyou.dat"))));

            // An entry that points outside the output folder is left packed.
            File.WriteAllBytes(webBk.Path_("evil.zip"), WebBk.Zip(("../evil.txt", new byte[] { 1 }), ("ok.txt", new byte[] { 2 })));
            // Decompress still returns true, and the entry with ../ would have landed in the
            // folder above out2, which is where evil.txt is checked for.
            Assert.True(Common.Decompress(webBk.Path_("out2"), webBk.Path_("evil.zip")));
            Assert.True(File.Exists(webBk.Path_("out2", "ok.txt")));
            Assert.False(File.Exists(webBk.Path_("evil.txt")));
        }

        [Fact]
        public void LoginAcceptsAnAccountOfTheServiceAndRefusesOthers()
        {
            var management = new DataManagement();
            // Starts with an empty token so that the Login calls alone decide the outcome.
            management.SetApiParameter(webBk.Server.BaseUrl, "");
            var usage = new Usagedata();

            Assert.False(management.Login(new AuthInfo { id = "user1", password = "wrong" }));
            Assert.True(management.Login(new AuthInfo { id = "user2", password = "pass2" }));
            // Usagedata succeeds only after a good login, and it fills the passed object through
            // ref.
            Assert.True(management.Usagedata(ref usage));
            Assert.True(usage.used_size_enabled);
        }

        [Fact]
        public void UploadAfterCompressSendsPlansWhereTheUserChose()
        {
            webBk.WriteData("articles", "[{article_id:'A1',article_name:'鈴木様邸',comment:''},{article_id:'A2',article_name:'田中様邸',comment:''}]");
            webBk.WriteData("plans", "[{article_id:'A1',plan_id:'P1',plan_name:'旧プラン',memo01:'',memo02:'',ground_floor:'1',basement_floor:'0'}]");
            // Plan folders named by full path, as 物件選択 names them (<id>.cg).
            string kitchen = MakeFolder(webBk.Path_("DATA", "K1.cg"), ("GAIYOU/gaiyou.dat", "k"));
            // The linked file points this export back at article A1, plan P1.
            string exported = MakeFolder(webBk.Path_("DATA", "E1.cg"), ("GAIYOU/gaiyou.dat", "e"), ("WebBkAccess.json", "{article_id:'A1',plan_id:'P1'}"));
            var bukken = new BukkenInfo { id = "B1", name = "高橋様邸" };
            bukken.infos.Add(new PlanInfo { id = kitchen.Substring(0, kitchen.Length - 3), name = "キッチン", is_upload = true, ground_floor = "2" });
            bukken.infos.Add(new PlanInfo { id = exported.Substring(0, exported.Length - 3), name = "新プラン", is_upload = true, is_export = true, ground_floor = "3" });
            var infos = new List<BukkenInfo> { bukken };
            var compressed = new Reports<CompressInfo>();
            var uploaded = new Reports<UploadInfo>();
            DataManagement management = LoggedIn();

            // Compress.Run packs the plans first, and Upload sends only packed ones.
            Compress.Run(compressed, infos);
            // With no article ID or name, the ordinary plan goes to a new article named after the
            // bukken, while the export, which is not sent to the default, overwrites P1.
            Upload.Run(uploaded, null, null, infos, false, ref management);

            Assert.True(compressed.Items.Last().is_success && uploaded.Items.Last().is_success);
            JToken article = webBk.Data("articles").Single(a => (string)a["article_name"] == "高橋様邸");
            var plans = webBk.Data("plans");
            // Single also proves that the export did not land in the new article.
            Assert.Equal("キッチン", (string)plans.Single(p => (string)p["article_id"] == (string)article["article_id"])["plan_name"]);
            // The export replaces P1's name and ground floor with its own values, 新プラン and 3.
            Assert.Equal(("新プラン", "3"), ((string)plans.Single(p => (string)p["plan_id"] == "P1")["plan_name"], (string)plans.Single(p => (string)p["plan_id"] == "P1")["ground_floor"]));

            // With the export sent to the chosen article too, both plans become new plans of A2.
            Upload.Run(uploaded, "A2", "田中様邸", infos, true, ref management);

            Assert.Equal(new[] { "キッチン", "新プラン" }, webBk.Data("plans").Where(p => (string)p["article_id"] == "A2").Select(p => (string)p["plan_name"]).OrderBy(n => n));
        }

        [Fact]
        public void Download3DDataRestoresTheOriginalFileNames()
        {
            // The 3D data as Upload3DD sends it: files renamed fileNN, filelist.txt mapping them back.
            webBk.WriteData("files", "[{file_id:'F3',kind:107,article_id:'A1',plan_id:'P9',file_name:'3DD.zip',key:'k',file_size:1}]");
            // The stored file is a zip in which filelist.txt maps each display name to its fileNN
            // name, without the extension.
            File.WriteAllBytes(webBk.Server.DataPath("webservice", "files", "F3"), WebBk.Zip(
                ("3D_DATA_BK/filelist.txt", Encoding.UTF8.GetBytes("\"正面図\",\"file00\"\r\n\"屋根\",\"file01\"\r\n")),
                ("3D_DATA_BK/file00.obj", Encoding.UTF8.GetBytes("front")),
                ("3D_DATA_BK/file01.obj", Encoding.UTF8.GetBytes("roof"))));
            string download = Path.Combine(Common.GetDownloadPath(true), "P9");
            using (var form = new SelectDownload3DDForm())
            {
                // The form's dataManagement is private, so the logged-in instance is put in place
                // through reflection.
                typeof(SelectDownload3DDForm).GetField("dataManagement", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, LoggedIn());
                try
                {
                    Assert.True(form.Download3DData(new DmFileInfo { file_id = "F3", plan_id = "P9" }));

                    // Ordinal ordering keeps the expected order fixed regardless of the culture's
                    // sort rules.
                    Assert.Equal(new[] { "屋根.obj", "正面図.obj" }, form.data_files.Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.Equal("front", File.ReadAllText(form.data_files.Single(f => f.EndsWith("正面図.obj"))));
                }
                finally
                {
                    // The download folder is under Common.GetDownloadPath rather than webBk's
                    // folders, so it is removed here, even when an assertion fails.
                    Common.CleanDirectory(download, true);
                }
            }
        }

        [Fact]
        public void UploadFormLeavesOutPlansBeforeTheStartDateAndNotExportedWhenAsked()
        {
            DataManagement management = LoggedIn();
            using (var form = new SelectUploadPlanForm(webBk.Root, ref management, "", new string[0]))
            {
                var bukken = new BukkenInfo { id = "B1", name = "高橋様邸" };
                var old = new PlanInfo { id = "P1", name = "old", update_at = new DateTime(2020, 1, 1), is_upload = true };
                var recent = new PlanInfo { id = "P2", name = "recent", update_at = DateTime.Now.AddDays(-1), is_upload = true };
                var exported = new PlanInfo { id = "P3", name = "exported", update_at = DateTime.Now.AddDays(-1), is_upload = true, is_export = true };
                bukken.infos.AddRange(new[] { old, recent, exported });
                form.infos.Add(bukken);
                Func<string, FieldInfo> field = name => typeof(SelectUploadPlanForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                Action setTree = () => typeof(SelectUploadPlanForm).GetMethod("SetTreeItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

                // As the form's Load does: no start date, today as the end date.
                typeof(SelectUploadPlanForm).GetMethod("InitDateTimePicker", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                // Set after InitDateTimePicker so that the reset it performs does not clear this
                // start date.
                field("startDateTime").SetValue(form, new DateTime(2021, 1, 1));
                // SetTreeItem writes its filtering back into is_upload: the plan updated before
                // the start date is turned off, and the two recent plans stay on.
                setTree();
                Assert.Equal((false, true, true), (old.is_upload, recent.is_upload, exported.is_upload));

                ((System.Windows.Forms.CheckBox)field("checkBox_export").GetValue(form)).Checked = true;
                // With the export checkbox on, the recent plan that was not exported is turned off
                // too.
                setTree();
                Assert.Equal((false, false, true), (old.is_upload, recent.is_upload, exported.is_upload));
                // The bukken's node is looked up by its id under the first root node, and only the
                // exported plan is left in it.
                Assert.Equal(new[] { "exported" }, ((System.Windows.Forms.TreeView)field("treeView_plan").GetValue(form)).Nodes[0].Nodes["B1"].Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void UploadFormShowsTheCalculatedSizeAndChecksTheFreeSpaceWhenTheCalculationEnds()
        {
            DataManagement management = LoggedIn();
            using (var form = new SelectUploadPlanForm(webBk.Root, ref management, "", new string[0]))
            {
                var bukken = new BukkenInfo { id = "B1", name = "高橋様邸" };
                var plan = new PlanInfo { id = "P1", name = "plan", update_at = DateTime.Now.AddDays(-1), is_upload = true };
                bukken.infos.Add(plan);
                form.infos.Add(bukken);
                Func<string, object> field = name => typeof(SelectUploadPlanForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Action<string, object[]> call = (name, args) => typeof(SelectUploadPlanForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
                call("InitDateTimePicker", null);
                call("SetTreeItem", null);
                // The calculation measures the plan, but the account has no free space left.
                plan.file_size = 2048;
                ((Usagedata)field("usagedata")).grade_limit = 0;

                // Sends only the finish flag of a packing report, which is enough to make the form
                // show the size and check the free space.
                call("DoCompress", new object[] { new CompressInfo { is_compress_finish = true } });

                Assert.Equal(Common.ToReadableSize(2048), ((System.Windows.Forms.Label)field("label_plan_capacity")).Text);
                // With no free space, the upload button stays disabled.
                Assert.False(((System.Windows.Forms.Button)field("button_upload")).Enabled);
            }
        }

        [Fact]
        public void ExportFormChoosesOnlyNodesThatCarryARadio()
        {
            // The root is the BUKKEN folder, whose only child is the plan folder K1.cg.
            string root = Directory.CreateDirectory(webBk.Path_("BUKKEN", "K1.cg")).Parent.FullName;
            using (var form = new SelectExportForm(true))
            {
                Func<string, FieldInfo> field = name => typeof(SelectExportForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                field("bsDataPath").SetValue(form, root);
                var tree = (TreeViewEx)field("treeView_target").GetValue(form);
                // As the form's Load does: the plan folders of the root, read on a worker, then the tree. The
                // wait ends once the plan node is in it.
                form.Show();
                // Pumps messages every 50 ms until the first node has a child, giving up after 100
                // rounds, about 5 seconds.
                for (int i = 0; i < 100 && (tree.Nodes.Count == 0 || tree.Nodes[0].Nodes.Count == 0); i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                System.Windows.Forms.TreeNode plan = tree.Nodes[0].Nodes[0];
                // Half the image width to the left of the node's text bounds, at mid height, falls
                // on the node's image, which the hit test confirms before the click.
                var image = new System.Drawing.Point(plan.Bounds.Left - tree.ImageList.ImageSize.Width / 2, plan.Bounds.Top + plan.Bounds.Height / 2);
                Assert.Equal(System.Windows.Forms.TreeViewHitTestLocations.Image, tree.HitTest(image).Location);

                // Calls the click handler directly with that point, because a simulated click
                // would not reach a form driven from the test.
                typeof(SelectExportForm).GetMethod("treeView_target_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { tree, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, image.X, image.Y, 0) });

                // A click on this plan node's image chooses nothing, so no target is set and
                // export stays disabled.
                Assert.Null(form.outputTarget);
                Assert.False(((System.Windows.Forms.Button)field("button_export").GetValue(form)).Enabled);
            }
        }
    }
}
