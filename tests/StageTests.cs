using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Content.Scritps;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class StageTests : EngineTest
    {
        public StageTests()
        {
            Directory.CreateDirectory(dataDir);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("FACE_LANDMARKS_FILE", null);
            base.Dispose();
        }

        // The program as the Player starts it, with the desktop page left as its menu would leave it.
        private static void StartStage()
        {
            StartProgram();
            UIPageCtrl.Instance.HidePage("AIDesktopGirlPage");
        }

        private static void OpenStage()
        {
            StartStage();
            UIPageCtrl.Instance.OpenMainPage();
            Host.Frame();
        }

        private static GameObject HomeAvatar => HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject();

        private static AudioSource Music => EnvInstanceCtrl.Instance.GetMusic().GetResObject().GetComponent<AudioSource>();

        private ResItem Song(float seconds)
        {
            var name = "song" + seconds.ToString(CultureInfo.InvariantCulture);
            var path = Path.Combine(dataDir, name + ".wav");
            var samples = (int)(8000 * seconds);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + samples * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples * 2);
                for (var i = 0; i < samples; i++)
                    writer.Write((short)(8000 * Math.Sin(i * 0.3)));
            }
            return new ResItem { name = name, resUrl = path, resItemSaveType = ResItemSaveType.DESKTOP_FILE };
        }

        // A camera motion: from 40 units in front of the origin at frame 0 to 20 units at lastFrame.
        private ResItem CameraMotion(int lastFrame)
        {
            var path = Path.Combine(dataDir, "camera.vmd");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("Vocaloid Motion Data 0002".PadRight(30, '\0').ToCharArray());
                writer.Write(new byte[20]);
                writer.Write(0u);
                writer.Write(0u);
                writer.Write(2u);
                foreach (var (frame, distance) in new[] { (0u, -40f), ((uint)lastFrame, -20f) })
                {
                    writer.Write(frame);
                    writer.Write(distance);
                    foreach (var v in new[] { 0f, 10f, 0f, 0f, 0f, 0f })
                        writer.Write(v);
                    writer.Write(Enumerable.Repeat((byte)20, 24).ToArray());
                    writer.Write(30u);
                    writer.Write((byte)0);
                }
                writer.Write(0u);
                writer.Write(0u);
            }
            return new ResItem { name = "camera", resUrl = path, resItemSaveType = ResItemSaveType.DESKTOP_FILE };
        }

        [Fact]
        public void StageReplayPlaysPausesStepsAndSeeksTheSelectedMusicAndCameraTogether()
        {
            OpenStage();
            VRMInstanceCtrl.Instance.GetItemCtrl(ItemType.Music).OnSelectItem(Song(2f));
            VRMInstanceCtrl.Instance.GetItemCtrl(ItemType.CameraPose).OnSelectItem(CameraMotion(90));
            var saved = JObject.Parse(File.ReadAllText(DictDataManager.PersisUserDirPath + "/appData"));
            Assert.Equal("song2", (string)saved["musicResItem"]["name"]);
            Assert.Equal("camera", (string)saved["cameraResItem"]["name"]);

            var music = EnvInstanceCtrl.Instance.GetMusic();
            var camera = EnvInstanceCtrl.Instance.GetCamera();
            Host.RunFor(0.3f);
            ConsoleScreen.Execute("click MainUIPage/rePlay");
            var bar = Object.FindObjectOfType<PlayingPage>();
            Assert.Equal("90", bar.total.text);
            Assert.Equal(0, music.GetCurrentPlayTimeFrame());
            Assert.Equal(60, music.GetResTimeFrame());

            // 17 frames of 0.03 s are 15.3 frames at 30 a second.
            Host.RunFrames(17, 0.03f);
            Assert.Equal(15, music.GetCurrentPlayTimeFrame());
            Assert.Equal(15, StageInstanceCtrl.Instance.GetCurrentTime());
            Assert.Equal("15", bar.current.text);

            ConsoleScreen.Execute("click playMode/continueOrPauseBtn");
            Host.RunFrames(17, 0.03f);
            Assert.False(Music.isPlaying);
            Assert.Equal(15, music.GetCurrentPlayTimeFrame());
            Assert.Equal(15, camera.GetCurrentPlayTimeFrame());

            // The music takes a frame as 0.033 s: 0.51 + 5 * 0.033 s is frame 20.25.
            ConsoleScreen.Execute("click playMode/forward2");
            Assert.Equal(20, music.GetCurrentPlayTimeFrame());
            Assert.Equal(20, camera.GetCurrentPlayTimeFrame());
            Assert.False(Music.isPlaying);

            ConsoleScreen.Execute("set playMode/slidder 0.5");
            Assert.Equal(30, music.GetCurrentPlayTimeFrame());
            Assert.Equal(45, camera.GetCurrentPlayTimeFrame());
            // Half way the camera stands 30 MMD units (0.08 m each) from the look-at point 10 units up.
            Assert.InRange(Vector3.Distance(new Vector3(0f, 0.8f, 2.4f), camera.GetResObject().transform.localPosition), 0f, 1e-4f);

            ConsoleScreen.Execute("click playMode/continueOrPauseBtn");
            Host.RunFrames(17, 0.03f);
            Assert.Equal(45, music.GetCurrentPlayTimeFrame());
            Assert.Equal(60, camera.GetCurrentPlayTimeFrame());

            ConsoleScreen.Execute("click playMode/exitPlayBtn");
            Assert.False(Music.isPlaying);
            Assert.Equal(0, music.GetCurrentPlayTimeFrame());
            Assert.Equal(0, camera.GetCurrentPlayTimeFrame());
            Assert.InRange(Vector3.Distance(new Vector3(0f, 1.3f, 2.5f), camera.GetResObject().transform.localPosition), 0f, 1e-4f);
        }

        [Fact]
        public void MusicThatRanOutStartsAgainWhenTheStageStepsBack()
        {
            OpenStage();
            VRMInstanceCtrl.Instance.GetItemCtrl(ItemType.Music).OnSelectItem(Song(0.5f));
            ConsoleScreen.Execute("click MainUIPage/rePlay");
            Host.RunFor(0.6f);
            Assert.False(Music.isPlaying);

            ConsoleScreen.Execute("click playMode/back2");
            Assert.True(Music.isPlaying);
        }

        [Fact]
        public void ChoosingNoMusicKeepsTheStageSilentWhenItIsStepped()
        {
            OpenStage();
            var music = VRMInstanceCtrl.Instance.GetItemCtrl(ItemType.Music);
            music.OnSelectItem(Song(2f));
            music.OnSelectItem(DictDataManager.Instance.GetResItems(ItemType.Music).Find(item => item.isInner));
            Assert.False(Music.isPlaying);

            ConsoleScreen.Execute("click MainUIPage/rePlay");
            Host.Frame();
            Assert.Equal("", ConsoleScreen.Execute("click playMode/forward1"));
            Assert.False(Music.isPlaying);
        }

        [Fact]
        public void AvatarSlotsAddedAndRemovedOnTheAvatarPageAreSavedAndStandOnTheStage()
        {
            StartStage();
            UIPageCtrl.Instance.ShowAvatarPage();
            Host.Frame();
            // The last cell adds a copy of the selected slot; the stage has four places.
            for (var i = 0; i < 4; i++)
                ConsoleScreen.Execute("click avatarPreviewCtrl/gridLayoutGroup/itemPreview(Clone)/addImage");
            Assert.Equal(4, DictDataManager.Instance.GetCurApp().avatarDatas.Count);
            Host.Frame();
            // Adding shows the selected first slot's delete button again, but the first slot stays.
            ConsoleScreen.Execute("click avatarPreviewCtrl/gridLayoutGroup/itemPreview(Clone)/deleteBtn");
            Assert.Equal(4, DictDataManager.Instance.GetCurApp().avatarDatas.Count);
            ConsoleScreen.Execute("click avatarPreviewCtrl/gridLayoutGroup/itemPreview(Clone)/deleteBtn");
            Assert.Equal(3, DictDataManager.Instance.GetCurApp().avatarDatas.Count);

            ConsoleScreen.Execute("click AvatarUIPage/exit");
            Host.Frame();
            var saved = JObject.Parse(File.ReadAllText(DictDataManager.PersisUserDirPath + "/appData"));
            Assert.Equal(new[] { "DefaultAvatar", "DefaultAvatar", "DefaultAvatar" }, saved["avatarDatas"].Select(d => (string)d["avatar"]["name"]));
            var team = TeamInstanceCtrl.Instance.GetSceneAvatarCtrls();
            Assert.Equal(new[] { "Slot0", "Slot1", "Slot2" }, team.Select(c => c.GetCtrl(ItemType.Avator).GetCtrlRoot().transform.parent.name));
            Assert.All(team, c => Assert.True(c.GetCtrl(ItemType.Avator).GetResObject().activeInHierarchy));
        }

        [Fact]
        public void AProjectOpenedFromTheSettingsPageShowsItsOwnScene()
        {
            OpenStage();
            var stage = new GameObject("Stage").AddComponent<SkinnedMeshRenderer>();
            stage.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up } };
            stage.sharedMesh.SetTriangles(new[] { 0, 1, 2 }, 0);
            stage.bones = new[] { stage.transform };
            var pmx = LogicPMXModelLoader.ExportSMRS(new List<SkinnedMeshRenderer> { stage }, dataDir, "Stage").Result;
            Object.DestroyImmediate(stage.gameObject);
            var scene = VRMInstanceCtrl.Instance.GetItemCtrl(ItemType.Scene);
            // A scene file that is no model fails to load, shows why and takes its loading page away.
            File.WriteAllText(Path.Combine(dataDir, "Broken.pmx"), "no model");
            scene.OnSelectItem(new ResItem { name = "Broken", resUrl = Path.Combine(dataDir, "Broken.pmx"), resItemSaveType = ResItemSaveType.DESKTOP_FILE });
            Assert.True(Host.RunUntil(() => UIPageCtrl.Instance.HasShowedPage("ExceptionPage"), 5f));
            Assert.False(UIPageCtrl.Instance.HasShowedPage("LoadingPage"));
            scene.OnSelectItem(new ResItem { name = "Stage", resUrl = pmx, resItemSaveType = ResItemSaveType.DESKTOP_FILE });
            Assert.True(Host.RunUntil(() => scene.GetBindResItem().name == "Stage", 5f));
            var shown = scene.GetResObject();
            DictDataManager.Instance.SaveAppProjectDataAs("staged");

            // A new project plays the default scene; the settings page's file tab opens the saved one again.
            VRMInstanceCtrl.Instance.NewApp();
            Assert.Equal("DefaultScene", scene.GetBindResItem().name);
            Assert.False(shown.activeInHierarchy);
            ConsoleScreen.Execute("click MainUIPage/settingBtn");
            Host.Frame();
            Assert.Equal("", ConsoleScreen.Execute("click FileConent/gridLayoutGroup/wifiFileItem(Clone)/addBtn"));
            Assert.True(Host.RunUntil(() => scene.GetBindResItem().name == "Stage", 5f));
            Assert.True(shown.activeInHierarchy);
        }

        [Fact]
        public void SkinPartExportedFromTheSplitPageIsWornThroughTheSkinChangePageInPlaceOfAnOwnPart()
        {
            StartStage();
            UIPageCtrl.Instance.ShowAvatarPage();
            Host.Frame();
            // Two parts skinned to the default avatar's head, written as a .vrm by the split page's exporter.
            var head = HomeAvatar.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
            var parts = new[] { "body", "hair" }.Select(name =>
            {
                var smr = new GameObject(name).AddComponent<SkinnedMeshRenderer>();
                smr.transform.SetParent(HomeAvatar.transform, false);
                smr.sharedMesh = new Mesh { vertices = new[] { head.position, head.position + Vector3.up, head.position + Vector3.right } };
                smr.sharedMesh.boneWeights = Enumerable.Repeat(new BoneWeight { weight0 = 1f }, 3).ToArray();
                smr.sharedMesh.bindposes = new[] { head.worldToLocalMatrix };
                smr.sharedMesh.SetTriangles(new[] { 0, 1, 2 }, 0);
                smr.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
                smr.bones = new[] { head };
                return smr;
            }).ToList();
            var export = Content.Scritps.Model.VRMFileLoader.ExportSMRS(parts, dataDir, "Duo");
            Assert.True(Host.RunUntil(() => export.IsCompleted, 5f));
            parts.ForEach(smr => Object.DestroyImmediate(smr.gameObject));
            HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().PlayRes(new ResItem { name = "Duo", resUrl = export.Result, resItemSaveType = ResItemSaveType.DESKTOP_FILE }, ItemType.Avator);
            Assert.True(Host.RunUntil(() => HomeAvatar?.name == "Duo", 10f));
            var driver = HomeAvatar.GetComponent<CrossAnimPlayerDriver>();

            ConsoleScreen.Execute("click AvatarUIPage/avatarSplitBtn");
            Host.Frame();
            Object.FindObjectOfType<MeshSplitPage>().items[1].Toggle.isOn = true;
            Assert.Equal("", ConsoleScreen.Execute("click MeshSplitPage/exportPMXBtn"));
            Assert.True(Host.RunUntil(() => DictDataManager.Instance.GetResItems(ItemType.SkinPart).Count == 1, 10f));
            var part = DictDataManager.Instance.GetResItems(ItemType.SkinPart)[0];
            Assert.Equal("", ConsoleScreen.Execute("click meshSplitMode/exit"));

            // On the skin-change page the exported part is worn and the avatar's own second part hidden.
            Assert.Equal("", ConsoleScreen.Execute("click AvatarUIPage/changeSKinBtn"));
            Host.Frame();
            var rows = Object.FindObjectsOfType<SkinPartItem>();
            rows.First(r => r.key == part.resUrl).Toggle.isOn = true;
            Assert.True(Host.RunUntil(() => driver.HasCustomSkinPart(part.resUrl), 10f));
            rows.First(r => r.key == driver.GetSkinBySelf()[1].name).Toggle.isOn = false;
            Host.Frame();

            // The part was cut from the hidden avatar, so it keeps the humanoid that binds it.
            Assert.NotNull(driver.CustomSmrs[0].pool.GetComponent<Animator>()?.avatar);
            Assert.Equal(new[] { true, false }, driver.GetSkinBySelf().Select(smr => smr.enabled));
            Assert.Equal(3, HomeAvatar.GetComponentsInChildren<SkinnedMeshRenderer>().Length);
            var saved = JObject.Parse(File.ReadAllText(DictDataManager.PersisUserDirPath + "/systemData"))["avatarSkinDatas"][export.Result];
            Assert.Equal(new[] { driver.GetSkinBySelf()[1].name }, saved["removeSelfSmr"].Select(t => (string)t));
            Assert.Equal(new[] { part.resUrl }, saved["addSkinParts"].Select(t => (string)t));
        }

        private static readonly string[] Morphs = { "あ", "い", "う", "え", "お", "ウィンク", "ウィンク右" };

        // The sample's neutral face, then the same face rolled 20 degrees in the image with its mouth
        // open and the eye that mirrors to the avatar's left nearly shut.
        private string LandmarkFrames()
        {
            var sample = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "MediaPipe", "face_landmarks_sample.txt")).First(l => !l.StartsWith("#"));
            var v = sample.Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            var eyes = Vector2.Distance(new Vector2(v[3 * 133], v[3 * 133 + 1]), new Vector2(v[3 * 362], v[3 * 362 + 1]));
            v[3 * 14 + 1] = v[3 * 13 + 1] - 0.5f * eyes;
            foreach (var (upper, lower) in new[] { (387, 373), (386, 374), (385, 380) })
                v[3 * lower + 1] = v[3 * upper + 1] - 0.001f;
            var roll = Quaternion.AngleAxis(20f, Vector3.forward);
            for (var i = 0; i < v.Length; i += 3)
            {
                var p = roll * new Vector3(v[i] - 0.5f, v[i + 1] - 0.5f, v[i + 2]);
                v[i] = p.x + 0.5f;
                v[i + 1] = p.y + 0.5f;
                v[i + 2] = p.z;
            }
            var path = Path.Combine(dataDir, "landmarks.txt");
            File.WriteAllLines(path, new[] { sample, string.Join(" ", v.Select(x => x.ToString(CultureInfo.InvariantCulture))) });
            return path;
        }

        [Fact]
        public void FaceTracingDrivesTheMouthWinkAndHeadOfTheAvatarFromLandmarkFrames()
        {
            Environment.SetEnvironmentVariable("FACE_LANDMARKS_FILE", LandmarkFrames());
            StartStage();
            UIPageCtrl.Instance.ShowAvatarPage();
            Host.Frame();
            var mesh = new Mesh { vertices = new Vector3[3] };
            foreach (var morph in Morphs)
                mesh.AddBlendShapeFrame(morph, 100f, new[] { Vector3.up, Vector3.up, Vector3.up }, null, null);
            var face = new GameObject("face").AddComponent<SkinnedMeshRenderer>();
            face.sharedMesh = mesh;
            face.transform.SetParent(HomeAvatar.transform, false);
            var head = HomeAvatar.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);

            ConsoleScreen.Execute("set tabs/Emotion on");
            Assert.Equal("", ConsoleScreen.Execute("click AvatarUIPage/emotionCapture"));
            Host.Frame();
            var neutral = Morphs.Select((m, i) => face.GetBlendShapeWeight(i)).ToArray();
            var straight = head.rotation;
            Host.Frame();
            var moved = Morphs.Select((m, i) => face.GetBlendShapeWeight(i)).ToArray();

            Assert.Equal(new float[] { 0, 0, 0, 0, 0, 0, 0 }, neutral);
            Assert.Equal(new float[] { 100, 0, 10, 0, 40, 100, 0 }, moved);
            Assert.Equal(20f, Quaternion.Angle(straight, head.rotation), 1);
        }

        [Fact]
        public void NodeDebugSwitchedOnWhileTheFacePageIsOpenPlacesTheNodesAndTrackingGoesOn()
        {
            StartStage();
            UIPageCtrl.Instance.ShowAvatarPage();
            Host.Frame();
            ConsoleScreen.Execute("set tabs/Emotion on");
            ConsoleScreen.Execute("click AvatarUIPage/emotionCapture");
            Host.Frame();
            UIPageCtrl.Instance.OpenSetting("Debug");
            Host.Frame();
            ConsoleScreen.Execute("set showCaptureNode 1");
            Host.RunFrames(2);
            ConsoleScreen.Execute("set showCaptureNode 0");
            Assert.False(UIPageCtrl.Instance.HasShowedPage("ExceptionPage"));
            Assert.NotEqual(GameObject.Find("H:0").transform.position, GameObject.Find("H:467").transform.position);
        }

        [Fact]
        public void GameModeWalksTheAvatarTheWayTheCameraLooksWhileWIsHeld()
        {
            StartStage();
            UIPageCtrl.Instance.ShowAvatarPage();
            Host.Frame();
            ConsoleScreen.Execute("click AvatarUIPage/gamePlayBtn");
            Host.RunFor(0.5f);
            var avatar = HomeAvatar.transform;
            var start = avatar.position;

            // Five units a second while W is held for a second, turning to face the way the camera looks.
            ConsoleScreen.Execute("key W 1");
            Host.RunFor(1.2f);
            var look = Camera.main.transform.forward;
            var walked = avatar.position - start;
            Assert.True(Vector3.Angle(look, avatar.forward) < 1f);
            Assert.InRange(walked.magnitude, 4f, 5.05f);
            Assert.True(Vector3.Dot(walked, look) > 4f);
            var stopped = avatar.position;
            Host.RunFor(0.5f);
            Assert.Equal(stopped, avatar.position);
        }

        [Fact]
        public void ADragOnTheTouchPadsJoystickWalksTheAvatar()
        {
            StartStage();
            UIPageCtrl.Instance.ShowAvatarPage();
            Host.Frame();
            ConsoleScreen.Execute("click AvatarUIPage/gamePlayBtn");
            Host.RunFor(0.5f);
            var start = HomeAvatar.transform.position;

            Assert.Equal("", ConsoleScreen.Execute("drag 1200 540 1200 640 0.5"));
            Assert.InRange(Vector3.Distance(start, HomeAvatar.transform.position), 1f, 2.55f);
        }

        // Holds the button while the mouse moves 20 px right and 5 px up a frame.
        private static void Drag(KeyCode button, int frames)
        {
            Input.PressKey(button, frames / 60f);
            Host.Frame();
            for (var i = 0; i < frames; i++)
            {
                Input.mousePosition += new Vector3(20f, 5f, 0f);
                Host.Frame();
            }
        }

        [Fact]
        public void RightDragOrbitsTheCameraAroundThePivotThatResetRotationPosSet()
        {
            // The desktop page, shown at the start, keeps the camera still.
            StartProgram();
            var camera = Camera.main.transform;
            var before = camera.position;
            Drag(KeyCode.Mouse1, 10);
            Assert.Equal(before, camera.position);

            UIPageCtrl.Instance.HidePage("AIDesktopGirlPage");
            var pivot = new Vector3(1f, 0.5f, -1f);
            camera.GetComponent<CameraInterController>().ResetRotationPos(pivot);
            var distance = Vector3.Distance(pivot, camera.position);
            Drag(KeyCode.Mouse1, 10);
            Assert.True(Vector3.Distance(before, camera.position) > 0.5f);
            Assert.Equal(distance, Vector3.Distance(pivot, camera.position), 4);
        }
    }
}
