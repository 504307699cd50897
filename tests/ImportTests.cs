/*
 * Exercises importing through the running program: a zipped model pack, a loose PMX beside a
 * licence file, a Wi-Fi upload, stage projects saved from the settings page, and cached eye
 * settings. Source files are built in a separate outside folder and fed in through console
 * commands that click UI paths and type file paths. The PMX is made by exporting a small skinned
 * humanoid, and the VMDs are bare byte arrays. Results are checked in the console's UI tree, in
 * the JSON catalogues, and in the files copied into persistent data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Content.Scritps;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class ImportTests : EngineTest
    {
        /// <summary>
        /// The constructor sets this variable to a free loopback port, and the Wi-Fi tab's address
        /// is later expected to show that port.
        /// </summary>
        private const string PortVariable = "WIFI_UPLOAD_PORT";
        private readonly string outside;
        private readonly int port;

        public ImportTests()
        {
            // xUnit builds a new instance for each test, so the outside folder is wiped and
            // recreated every time.
            outside = Path.Combine(Path.GetTempPath(), "unity-tests", "ImportTestsOutside");
            if (Directory.Exists(outside))
                Directory.Delete(outside, true);
            Directory.CreateDirectory(outside);
            // Binding to port 0 lets the OS pick a free port, which is read and then released
            // before the program starts.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable(PortVariable, port.ToString());
        }

        public override void Dispose()
        {
            base.Dispose();
            // Clears the port variable so that it does not carry over into later test classes.
            Environment.SetEnvironmentVariable(PortVariable, null);
        }

        private static string Run(string line)
        {
            return ConsoleScreen.Execute(line);
        }

        // A right click opens the desktop page's menu; its items start listening a frame later.
        private static void ClickMenu(string item)
        {
            Run("mouse 1 100 100");
            Host.RunFrames(3);
            Assert.Equal("", Run("click menuObj/" + item));
        }

        // Waits until the home avatar wears the model and its head image is written, after which its licence is looked up.
        private static void AwaitWorn(string name, string headImage)
        {
            // HomeAvatar may be null until a model is bound, hence the null-conditional; the wait
            // gives up after 10 s.
            Assert.True(Host.RunUntil(() => HomeAvatar?.name == name && File.Exists(headImage), 10f));
            Host.RunFrames(2);
        }

        /// <summary>
        /// The resource bound to the home scene avatar's Avator control, whose name is the imported
        /// model's name.
        /// </summary>
        private static ResItem HomeAvatar => HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetBindResItem();

        private static JToken Catalogue(string configName)
        {
            // Each catalogue is a JSON file named after its type in the persistent config folder,
            // with its entries under lists.
            return JObject.Parse(File.ReadAllText(DictDataManager.PersisConfigDirPath + configName))["lists"];
        }

        // A humanoid of MMD-named bones whose head skins one triangle, written by the PMX exporter.
        private string ExportPmx()
        {
            var root = new GameObject("Body");
            var bones = new List<Transform>();
            // Each row gives a name, a parent index and a local x and y. A parent of -1 means the
            // root, and every other parent index points at an earlier row, so the order of rows
            // matters.
            foreach (var (boneName, parent, x, y) in new[]
            {
                ("センター", -1, 0f, 1f), ("上半身", 0, 0f, 0.1f), ("上半身2", 1, 0f, 0.15f), ("首", 2, 0f, 0.15f), ("頭", 3, 0f, 0.1f),
                ("左腕", 2, 0.15f, 0.1f), ("左ひじ", 5, 0.25f, 0f), ("左手首", 6, 0.25f, 0f), ("右腕", 2, -0.15f, 0.1f), ("右ひじ", 8, -0.25f, 0f), ("右手首", 9, -0.25f, 0f),
                ("左足", 0, 0.1f, -0.1f), ("左ひざ", 11, 0f, -0.4f), ("左足首", 12, 0f, -0.4f), ("右足", 0, -0.1f, -0.1f), ("右ひざ", 14, 0f, -0.4f), ("右足首", 15, 0f, -0.4f)
            })
            {
                var bone = new GameObject(boneName).transform;
                bone.SetParent(parent < 0 ? root.transform : bones[parent], false);
                bone.localPosition = new Vector3(x, y, 0f);
                bones.Add(bone);
            }
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.1f, 1.6f, 0f), new Vector3(0.1f, 1.6f, 0f), new Vector3(0f, 1.8f, 0f) };
            // Index 4 is the fifth row of the table, so that bone carries all three vertices at
            // full weight.
            var head = new BoneWeight { boneIndex0 = 4, weight0 = 1f };
            mesh.boneWeights = new[] { head, head, head };
            // One bind pose per bone, taken from the pose just built and in the same order as
            // skin.bones.
            mesh.bindposes = bones.ConvertAll(b => b.worldToLocalMatrix).ToArray();
            mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
            var skin = new GameObject("body").AddComponent<SkinnedMeshRenderer>();
            skin.transform.SetParent(root.transform, false);
            skin.sharedMesh = mesh;
            skin.bones = bones.ToArray();
            // Result blocks until the export task finishes, after which the scene objects are no
            // longer needed.
            var pmx = LogicPMXModelLoader.ExportSMRS(new List<SkinnedMeshRenderer> { skin }, outside, "Body").Result;
            UnityEngine.Object.DestroyImmediate(root);
            return pmx;
        }

        // A VMD of no bone key frames: the header, the model name, five counts, and as many zero face and camera frames as asked.
        private static byte[] EmptyVmd(int faces = 0, int cameras = 0)
        {
            // For faces 1, the layout is 30 header bytes and 20 name bytes, then the bone count at
            // 50 and the face count at 54. One 23-byte face frame follows from 58, then the camera
            // count at 81 and two more counts, 93 bytes in all. Bytes left unwritten stay zero.
            var vmd = new byte[30 + 20 + 5 * 4 + faces * 23 + cameras * 61];
            System.Text.Encoding.ASCII.GetBytes("Vocaloid Motion Data 0002").CopyTo(vmd, 0);
            BitConverter.GetBytes(faces).CopyTo(vmd, 54);
            BitConverter.GetBytes(cameras).CopyTo(vmd, 58 + faces * 23);
            return vmd;
        }

        // Pack.zip: the model with its licence, and a motion with no key frames in another folder.
        private string MakePack()
        {
            var zip = Path.Combine(outside, "Pack.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(ExportPmx(), "Body/Body.pmx");
                using (var writer = new StreamWriter(archive.CreateEntry("Body/readme.txt").Open()))
                    writer.Write("Credit the author.");
                // dance has no key frames, smile has one face frame and pan has one camera frame;
                // the import-all test expects them in the anims, emotions and cameras catalogues.
                foreach (var (entry, vmd) in new[] { ("Anim/dance.vmd", EmptyVmd()), ("Anim/smile.vmd", EmptyVmd(faces: 1)), ("Anim/pan.vmd", EmptyVmd(cameras: 1)) })
                    using (var stream = archive.CreateEntry(entry).Open())
                        stream.Write(vmd, 0, vmd.Length);
            }
            return zip;
        }

        [Fact]
        public void ZipChosenFromTheMenuIsUnpackedAndItsChosenModelCataloguedAndWorn()
        {
            Host.Attach();
            StartProgram();
            var zip = MakePack();

            ClickMenu("ImportAvatar");
            // The zip's path is given as the next console line after the menu item is clicked.
            Run(zip);
            Assert.True(Host.RunUntil(() => UIPageCtrl.Instance.HasShowedPage("SelectZipModelPage"), 10f));
            Host.Frame();

            // Avatar files first; other importable files are listed without an add button.
            var tree = Run("tree");
            Assert.Contains("zipModelFileItem(Clone)/fileName \"Body.pmx(", tree);
            Assert.Contains("zipModelFileItem(Clone)#2/fileName \"dance.vmd(", tree);
            Assert.True(tree.IndexOf("Body.pmx(", StringComparison.Ordinal) < tree.IndexOf("dance.vmd(", StringComparison.Ordinal));
            // Only the avatar row has a clickable add button; #2 in a path names the second row
            // clone.
            Assert.Single(tree.Split('\n'), line => line.EndsWith("zipModelFileItem(Clone)/addBtn [clickable]"));
            Assert.Contains("PMXLicensePage/text \"Credit the author.\"", tree);

            Assert.Equal("", Run("click zipModelFileItem(Clone)/addBtn"));
            // The archive is unpacked under res/avators, in a folder named after the zip without
            // its extension.
            var unpacked = Path.Combine(Application.persistentDataPath, "res", "avators", "Pack");
            AwaitWorn("Body", Path.Combine(unpacked, "Body", "Body.pmx_head.png"));

            Assert.False(UIPageCtrl.Instance.HasShowedPage("SelectZipModelPage"));
            // The unpacked model matches the exported one byte for byte. Only the model that was
            // added is catalogued, so dance is not among the motions yet.
            Assert.Equal(File.ReadAllBytes(Path.Combine(outside, "Body.pmx")), File.ReadAllBytes(Path.Combine(unpacked, "Body", "Body.pmx")));
            Assert.Contains(Catalogue("avators"), item => (string)item["name"] == "Body" && (string)item["resUrl"] == "res/avators/Pack/Body/Body.pmx");
            Assert.DoesNotContain(DictDataManager.Instance.GetResItems(ItemType.Anim), item => item.name == "dance");
            // The unpacked folder is remembered as a recently opened archive, and the user's
            // appData now points its first avatar at the model.
            Assert.Equal(new[] { "res/avators/Pack" }, DictDataManager.Instance.GetLastedOpenedZipDirs());
            var app = JObject.Parse(File.ReadAllText(DictDataManager.PersisUserDirPath + "/appData"));
            Assert.Equal("res/avators/Pack/Body/Body.pmx", (string)app["avatarDatas"][0]["avatar"]["resUrl"]);
        }

        [Fact]
        public void ImportAllFromARecentArchiveCataloguesEachFileByItsType()
        {
            Host.Attach();
            StartProgram();
            ClickMenu("ImportAvatar");
            var zip = MakePack();
            Run(zip);
            Assert.True(Host.RunUntil(() => UIPageCtrl.Instance.HasShowedPage("SelectZipModelPage"), 10f));
            Host.Frame();
            Assert.Equal("", Run("click SelectZipModelPage/closeBtn"));

            // The import page's local tab lists the archive opened before; its add button reopens the file list.
            UIPageCtrl.Instance.ShowImportPage(ItemType.Avator);
            Host.Frame();
            Assert.Contains("localContent/gridLayoutGroup/wifiFileItem(Clone)/fileName \"Pack\"", Run("tree"));
            Assert.Equal("", Run("click localContent/gridLayoutGroup/wifiFileItem(Clone)/addBtn"));
            Host.Frame();
            Assert.Equal("", Run("click SelectZipModelPage/selectAllBtn"));
            AwaitWorn("Body", Path.Combine(Application.persistentDataPath, "res", "avators", "Pack", "Body", "Body.pmx_head.png"));

            Assert.False(UIPageCtrl.Instance.HasShowedPage("SelectZipModelPage"));
            Assert.False(UIPageCtrl.Instance.HasShowedPage("ImportPage"));
            Assert.Contains(Catalogue("avators"), item => (string)item["resUrl"] == "res/avators/Pack/Body/Body.pmx");
            Assert.Contains(Catalogue("anims"), item => (string)item["name"] == "dance" && (string)item["resUrl"] == "res/avators/Pack/Anim/dance.vmd");
            Assert.Contains(Catalogue("emotions"), item => (string)item["resUrl"] == "res/avators/Pack/Anim/smile.vmd");
            Assert.Contains(Catalogue("cameras"), item => (string)item["resUrl"] == "res/avators/Pack/Anim/pan.vmd");
            // Besides the model, the imported motion dance is bound to the home avatar.
            Assert.Equal("dance", HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Anim).GetBindResItem().name);

            // An archive opened after the import page is gone is listed with no error.
            UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<ImportPage>(true).gameObject);
            ClickMenu("ImportAvatar");
            Run(zip);
            Assert.True(Host.RunUntil(() => UIPageCtrl.Instance.HasShowedPage("SelectZipModelPage"), 10f));
            Host.Frame();
            Assert.False(UIPageCtrl.Instance.HasShowedPage("ExceptionPage"));
        }

        [Fact]
        public void PmxLicenceBesideTheModelIsShownOnceForModelsThatShareIt()
        {
            Host.Attach();
            StartProgram();
            var folder = Path.Combine(outside, "Licensed");
            Directory.CreateDirectory(folder);
            var pmx = ExportPmx();
            File.Copy(pmx, Path.Combine(folder, "A.pmx"));
            File.Copy(pmx, Path.Combine(folder, "B.pmx"));
            File.WriteAllText(Path.Combine(folder, "licence.txt"), "Use with credit.");

            ClickMenu("ImportAvatar");
            Run(Path.Combine(folder, "A.pmx"));
            // A model beside a licence file is worn, and its licence page opens.
            Assert.True(Host.RunUntil(() => UIPageCtrl.Instance.HasShowedPage("PMXLicensePage"), 10f));
            Host.Frame();
            Assert.Equal("A", HomeAvatar.name);
            Assert.Contains("PMXLicensePage/text \"Use with credit.\"", Run("tree"));
            Assert.Equal("", Run("click PMXLicensePage/clostBen"));
            Assert.False(UIPageCtrl.Instance.HasShowedPage("PMXLicensePage"));

            ClickMenu("ImportAvatar");
            Run(Path.Combine(folder, "B.pmx"));
            // B uses the same licence file. The closed page does not come back once B is worn and
            // its licence looked up, and B's head image is written beside the source file.
            AwaitWorn("B", Path.Combine(folder, "B.pmx_head.png"));
            Assert.False(UIPageCtrl.Instance.HasShowedPage("PMXLicensePage"));
        }

        // Posts the file as the upload form does; gives the reply's status once it has come.
        private Func<HttpStatusCode?> Upload(string fileName, byte[] data)
        {
            // The file travels in a multipart form field named file, under the given file name.
            var form = new MultipartFormDataContent { { new ByteArrayContent(data), "file", fileName } };
            // The post is not awaited, so the test thread can keep running frames while the
            // program answers it.
            var post = new HttpClient().PostAsync("http://127.0.0.1:" + port + "/", form);
            // Result is read only once the task has completed, so polling never blocks; null means
            // no reply yet.
            return () => post.IsCompleted ? post.Result.StatusCode : (HttpStatusCode?)null;
        }

        [Fact]
        public void WifiUploadReachesTheImportPageListAndIsImportedOnce()
        {
            Host.Attach();
            StartProgram();
            UIPageCtrl.Instance.ShowImportPage(ItemType.Avator);
            Host.Frame();
            Assert.Equal("", Run("click ImportPage/tabs/Wifi"));
            Assert.Contains("wifiContent/wifiAddress \"Upload File From IP:127.0.0.1:" + port + "\"", Run("tree"));

            var status = Upload("wave.vmd", EmptyVmd());
            // The poll waits, up to 10 s, for both the reply and the row in the Wi-Fi list.
            Assert.True(Host.RunUntil(() => status() != null && Run("tree").Contains("wifiFileItem(Clone)/fileName \"wave.vmd\""), 10f));
            Assert.Equal(HttpStatusCode.OK, status());
            var uploaded = Path.Combine(Application.persistentDataPath, "wifiUpload", "wave.vmd");
            Assert.Equal(new[] { uploaded }, DictDataManager.Instance.GetWifiUploadFiles());
            // The upload is stored unchanged under wifiUpload in persistent data.
            Assert.Equal(EmptyVmd(), File.ReadAllBytes(uploaded));

            // Its extension makes it a motion; a second add is refused by name.
            Host.Frame();
            Assert.Equal("", Run("click wifiContent/gridLayoutGroup/wifiFileItem(Clone)/addBtn"));
            Assert.True(Host.RunUntil(() => File.Exists(DictDataManager.PersisConfigDirPath + "anims"), 5f));
            Assert.Contains(Catalogue("anims"), item => (string)item["name"] == "wave" && (string)item["resUrl"] == "res/anims/wave/wave.vmd");
            Assert.Equal(EmptyVmd(), File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "res", "anims", "wave", "wave.vmd")));
            Assert.Equal("", Run("click wifiContent/gridLayoutGroup/wifiFileItem(Clone)/addBtn"));
            // The second click still replies with an empty string; the refusal shows only in the
            // empty item list.
            Assert.Empty(NFSOFileXProcess.nfsoProcessItems);

            Assert.Equal("", Run("click wifiContent/gridLayoutGroup/wifiFileItem(Clone)/deleteBtn"));
            Host.Frame();
            // Delete removes the upload from the data manager's list, and its row a frame later.
            Assert.Empty(DictDataManager.Instance.GetWifiUploadFiles());
            Assert.DoesNotContain("wave.vmd", Run("tree"));
        }

        private static void SaveStageAs(string name)
        {
            // Save-as opens a popup a frame later; the name is typed into it and confirmed, and
            // one more frame lets the result settle.
            Assert.Equal("", Run("click FileConent/saveAsStageBtn"));
            Host.Frame();
            Assert.Equal("", Run("type SaveStagePopPage/tMPInputField " + name));
            Assert.Equal("", Run("click SaveStagePopPage/yesBtn"));
            Host.Frame();
        }

        [Fact]
        public void ProjectSavedAsOnTheSettingsPageIsListedOpenedAndDeleted()
        {
            Host.Attach();
            StartProgram();
            ClickMenu("Setting");
            Host.Frame();
            var data = DictDataManager.Instance;

            SaveStageAs("First");
            Assert.Equal("First", data.GetSys().curAppName);
            Assert.Contains("TipsPage/desc \"saved success!\"", Run("tree"));

            // The stage changes; a used name is refused and the saved file keeps the old stage.
            data.GetCurApp().musicResItem = data.GetResItems(ItemType.Music)[0];
            // Read before the repeated save, so that the refused save can be shown to leave the
            // file untouched; First is the only project at this point.
            var first = File.ReadAllText(data.GetAppProjects()[0]);
            SaveStageAs("First");
            Assert.Contains("TipsPage#2/desc \"repeated stage name,saved failed!\"", Run("tree"));
            Assert.Equal(first, File.ReadAllText(data.GetAppProjects()[0]));

            SaveStageAs("Second");
            Assert.Equal("Second", data.GetSys().curAppName);
            // The project list shows First but, as the later steps show, never the project that is
            // current.
            Assert.Contains("FileConent/gridLayoutGroup/wifiFileItem(Clone)/fileName \"First\"", Run("tree"));

            // Opening rebuilds the stage around the pooled avatar.
            Assert.Equal("", Run("click FileConent/gridLayoutGroup/wifiFileItem(Clone)/addBtn"));
            Host.RunFrames(2);
            Assert.False(UIPageCtrl.Instance.HasShowedPage("ExceptionPage"));
            Assert.Equal("First", data.GetSys().curAppName);
            // First was saved before the music item was set, so opening it brings back no music.
            Assert.Null(data.GetCurApp().musicResItem);
            var tree = Run("tree");
            Assert.Contains("FileConent/gridLayoutGroup/wifiFileItem(Clone)/fileName \"Second\"", tree);
            // Once First is current it leaves the list, and Second is listed in its place.
            Assert.DoesNotContain("fileName \"First\"", tree);

            Assert.Equal("", Run("click FileConent/gridLayoutGroup/wifiFileItem(Clone)/deleteBtn"));
            Host.Frame();
            // Deleting the only listed row removes Second. The project files carry no extension,
            // since their file names are the bare stage names.
            Assert.Equal(new[] { "First" }, Array.ConvertAll(data.GetAppProjects(), Path.GetFileName));
            Assert.DoesNotContain("fileName \"Second\"", Run("tree"));
        }

        [Fact]
        public void EyeSettingsAreCachedEveryTenSecondsAndReadBackOnTheNextStart()
        {
            Host.Attach();
            StartProgram();
            UIPageCtrl.Instance.ShowFaceLandMarkPage();
            Host.Frame();
            Assert.Equal("", Run("set FaceTracingPage/leftEyeMinSensitivity 0.3"));
            Assert.Equal("", Run("set FaceTracingPage/rightEyeMaxSensitivity 0.75"));

            var cache = DictDataManager.PersisUserDirPath + "/systemCacheData";
            // Runs until Time.time reaches 9.5 s, when no cache file exists yet; one more second
            // passes 10 s, and by then it has been written.
            Host.RunFor(9.5f - Time.time);
            Assert.False(File.Exists(cache));
            Host.RunFor(1f);
            var saved = JObject.Parse(File.ReadAllText(cache));
            Assert.Equal(0.3f, (float)saved["leftEyeMinValue"]);
            // The left minimum is stored as set, while the right maximum slider at 0.75 is stored
            // as 0.25; reading it back still shows 0.75.
            Assert.Equal(0.25f, (float)saved["rightEyeMaxValue"]);

            // The cache file stays on disk across Host.Reset, so the next start reads it.
            Host.Reset();
            StartProgram();
            UIPageCtrl.Instance.ShowFaceLandMarkPage();
            Host.Frame();
            var tree = Run("tree");
            Assert.Contains("FaceTracingPage/leftEyeMinSensitivity [slider 0.3 in", tree);
            Assert.Contains("FaceTracingPage/rightEyeMaxSensitivity [slider 0.75 in", tree);
            // A slider that was never set keeps 0.5.
            Assert.Contains("FaceTracingPage/leftEyeMaxSensitivity [slider 0.5 in", tree);
        }
    }
}
