/*
 * Exercises the voice features: MoeGoe synthesis and voice conversion, Azure text-to-speech and
 * recognition, microphone recording fed from a WAV file, live mode in the started program and the
 * settings page's engine choice. Results come back through callbacks, and Await steps the host
 * until one appears. Dispose resets the process-wide microphone input variable and the Azure
 * token, so one test's setup does not carry into the next.
 */
using System;
using System.IO;
using Content.ChatGPT;
using Content.MicroPhone;
using Content.Scritps;
using Content.VITS.MoeGoe.Scritps;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class VoiceTests : EngineTest, IClassFixture<ChatServerFixture>
    {
        private const string Text = "今天天气很好我们去公园";

        /// <summary>
        /// Walks up from the test binaries' folder to the first ancestor holding the MoeGoe
        /// executable; reaching the root without finding one fails the assert.
        /// </summary>
        private static string MoeGoeDir()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "MoeGoe", "MoeGoe.exe")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return Path.Combine(dir.FullName, "stubs", "MoeGoe");
        }

        // The settings page's three MoeGoe paths, at the stand-in program.
        private static void UseMoeGoe()
        {
            var moeGoe = MoeGoeDir();
            PlayerPrefs.SetString("AI_AUDIO_Engine_EXE", Path.Combine(moeGoe, "MoeGoe.exe"));
            PlayerPrefs.SetString("AI_AUDIO_Engine_MODEL", Path.Combine(moeGoe, "model.pth"));
            PlayerPrefs.SetString("AI_AUDIO_Engine_CONFIG", Path.Combine(moeGoe, "config.json"));
        }

        /// <summary>
        /// Null means no result yet, hence the class constraint. The host steps until result is
        /// non-null or timeout seconds pass, a timeout fails the test, and the value is then read
        /// once more and returned.
        /// </summary>
        private static T Await<T>(Func<T> result, float timeout = 60f) where T : class
        {
            Assert.True(Host.RunUntil(() => result() != null, timeout));
            return result();
        }

        public override void Dispose()
        {
            // The variable is process-wide, so it is cleared here rather than left for the next
            // test's microphone.
            Environment.SetEnvironmentVariable(Microphone.InputWavVariable, null);
            MicroSpeachConfig.ClearToken();
            base.Dispose();
        }

        [Fact]
        public void MoeGoeSpeaksTheTextIntoAWavThroughTheShellAndConvertsIt()
        {
            UseMoeGoe();
            var vits = new GameObject("MoeGoeVITS").AddComponent<MoeGoeVITSMono>();
            Assert.True(vits.IsEnvReady());
            Assert.Equal(new[] { "小雪", "Haruka", "Aoi", "Lin" }, vits.GetSpeakders());

            VITSResponse response = null;
            vits.SendText2Audio(Text, 7, 1, r => response = r);
            Await(() => response);

            Assert.True(response.success, response.error);
            Assert.Equal(7, response.token);
            Assert.StartsWith(Application.persistentDataPath + "/vits/audios/", response.filePath);
            var clip = WaveLoader.WaveLoader.LoadAudioClip(response.filePath, null, "speech");
            // With 11 characters the expected length is 0.2 + 11 × 0.2 = 2.4 s.
            Assert.Equal(22050, clip.frequency);
            // 0.1 s of silence each side, and four 50 ms tones for each character.
            Assert.Equal(0.2f + Text.Length * 0.2f, clip.length, 2);

            // The Azure recogniser hears the same words back.
            MicroSpeachConfig.UpdateToken("user-key", "eastasia");
            string heard = null;
            MicroSpeakToTextIns.Ins.RecognizeSpeech(response.filePath, (s, ok) => heard = ok ? s : "failed: " + s);
            Assert.Equal(Text, Await(() => heard));

            // The second process converts the WAV to another speaker: a semitone per id, so shorter.
            vits.ConvertAudio(response.filePath, 7, 2);
            // The converted file goes under convert_audios/7/, with speaker id 2 prefixed to the
            // source file's name.
            var converted = Application.persistentDataPath + "/vits/convert_audios/7/2_" + Path.GetFileNameWithoutExtension(response.filePath) + ".wav";
            Assert.True(Host.RunUntil(() => File.Exists(converted), 60f));
            var convertedClip = WaveLoader.WaveLoader.LoadAudioClip(converted, null, "converted");
            // Two semitones divide the length by 2^(2/12) ≈ 1.1225, so 2.4 s becomes about 2.138
            // s.
            Assert.Equal(clip.length / Math.Pow(2, 2 / 12.0), convertedClip.length, 2);

            UnityEngine.Object.DestroyImmediate(vits.gameObject);
        }

        [Fact]
        public void MoeGoeTestPlaysTheSpokenClipForItsLength()
        {
            var moeGoe = MoeGoeDir();
            var go = new GameObject("MoeGoeMonoTest");
            // The component is kept inactive while its fields are set, so its enable-time code
            // sees the paths, the text and the speaker.
            go.SetActive(false);
            var test = go.AddComponent<MoeGoeMonoTest>();
            test.exe = Path.Combine(moeGoe, "MoeGoe.exe");
            test.model = Path.Combine(moeGoe, "model.pth");
            test.config = Path.Combine(moeGoe, "config.json");
            test.text = "你好";
            test.speaker = 3;
            go.SetActive(true);
            Host.Frame();
            test.convert = true;

            // Waits until any AudioSource exists in the scene, then expects it to be playing
            // already.
            var source = Await(() => UnityEngine.Object.FindObjectOfType<AudioSource>());
            try
            {
                Assert.True(source.isPlaying);
                // Two characters give 0.2 + 2 × 0.2 = 0.6 s. After 0.5 s the clip still plays near
                // its end, and another 0.2 s, 0.7 s in all, passes the end.
                Assert.Equal(0.2f + 2 * 0.2f, source.clip.length, 2);
                Host.RunFor(source.clip.length - 0.1f);
                Assert.True(source.isPlaying);
                Assert.InRange(source.time, source.clip.length - 0.2f, source.clip.length);
                Host.RunFor(0.2f);
                Assert.False(source.isPlaying);
            }
            finally
            {
                // Removes the file under Application.dataPath named after the source's object,
                // then the test object, even when an assert has failed.
                File.Delete(Application.dataPath + "/" + source.gameObject.name);
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void ManualRecordingIsCutToTheHeldTime()
        {
            MicroSpeachConfig.UpdateToken("user-key", "eastasia");
            VITSResponse spoken = null;
            MicroTextToSpeakIns.Ins.RecognizeText(Text, 1, 0, r => spoken = r);
            Assert.True(Await(() => spoken).success, spoken.error);
            Environment.SetEnvironmentVariable(Microphone.InputWavVariable, spoken.filePath);

            var clip = ManualMicroPhoneCtrl.Instance.StartRecord(Microphone.devices[0]);
            Assert.Equal(60f, clip.length);
            Assert.True(Microphone.IsRecording(null));
            Host.RunFor(1.0f);
            // After 1.0 s the write position should be near 44100 samples, one second at 44100 Hz,
            // within ±800 samples (about 18 ms) of frame slack.
            Assert.InRange(Microphone.GetPosition(null), 44100 - 800, 44100 + 800);
            string heard = null;
            // Ending stops the microphone at once. The four characters take 0.1 + 4 × 0.2 = 0.9 s,
            // which fits in the second, while the fifth would end at 1.1 s.
            ManualMicroPhoneCtrl.Instance.EndRecord((s, ok) => heard = ok ? s : "failed: " + s);
            Assert.False(Microphone.IsRecording(null));

            // 0.1 s of lead and 0.2 s a character: one second holds the first four characters whole.
            Assert.Equal(Text.Substring(0, 4), Await(() => heard));
        }

        [Fact]
        public void LiveModeAnswersWhatItHearsAndGoesOnListening()
        {
            MicroSpeachConfig.UpdateToken("user-key", "eastasia");
            VITSResponse spoken = null;
            MicroTextToSpeakIns.Ins.RecognizeText(Text, 1, 0, r => spoken = r);
            var phrase = WaveLoader.WaveLoader.LoadAudioClip(Await(() => spoken).filePath, null, "phrase");
            // The room is quiet for a second, while the user switches the desktop girl to live mode.
            var samples = new float[phrase.samples * phrase.channels];
            phrase.GetData(samples, 0);
            // room is the phrase plus one second, and SetData at offset phrase.frequency, one
            // second in samples, leaves that first second silent.
            var room = AudioClip.Create("room", phrase.samples + phrase.frequency, phrase.channels, phrase.frequency, false);
            room.SetData(samples, phrase.frequency);
            room.SaveAsWav(Path.Combine(dataDir, "room.wav"));
            Environment.SetEnvironmentVariable(Microphone.InputWavVariable, Path.Combine(dataDir, "room.wav"));
            // The input variable is set before the program starts, so the program's microphone
            // input is room.wav from the start.
            StartProgram();
            ChatGPTConfig.SetCustomAPI("sk-local");

            ConsoleScreen.Execute("mouse right 960 540");
            Host.RunFrames(3);
            ConsoleScreen.Execute("click Chat_Live_Switch");
            var conversation = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation;
            // Live mode works when the latest system content starts with the recognised text in
            // its expected wording, and a microphone still recording shows it keeps listening.
            Assert.True(Host.RunUntil(() => conversation.GetLeatestSystemContent().StartsWith("你说：" + Text + "。")));
            Assert.True(Microphone.IsRecording(null));

            // Back on the desktop the girl chats again, and the menu switches her to live mode once more.
            UIPageCtrl.Instance.HidePage("AIDesktopGirlPage");
            UIPageCtrl.Instance.ShowAIDesktopGirlPage();
            ConsoleScreen.Execute("mouse right 960 540");
            Host.RunFrames(3);
            // After the page is shown again, the switch label is back to its first text, and one
            // click changes it to the other.
            var label = UnityEngine.Object.FindObjectOfType<AIChatLiveSwitch>().desc;
            Assert.Equal("对话模式", label.text);
            ConsoleScreen.Execute("click Chat_Live_Switch");
            Assert.Equal("主播模式", label.text);
        }

        [Fact]
        public void ChoosingTheMoeGoeEngineOnTheSettingsPageShowsItsFirstVoice()
        {
            UseMoeGoe();
            StartProgram();
            UIPageCtrl.Instance.OpenSetting("");
            Host.Frame();
            ConsoleScreen.Execute("click tabs/ChatGPTVITS");
            Host.Frame();

            // The set command must print nothing; the voice list then shows the same first speaker
            // that GetSpeakders lists for MoeGoe.
            Assert.Equal("", ConsoleScreen.Execute("set switchAudio MOEGOE"));
            Assert.Equal("小雪", UnityEngine.Object.FindObjectOfType<ChatGPTVITSSetting>().audioAvatar.captionText.text);
        }

        [Fact]
        public void AzureRefusesWithoutTheUsersKey()
        {
            // Value 0 must both equal MICSOFT and print as MICRO.
            Assert.Equal(TTSType.MICSOFT, (TTSType)0);
            Assert.Equal("MICRO", ((TTSType)0).ToString());
            // A key made only of spaces is stored as an empty string, while the region is still
            // stored.
            MicroSpeachConfig.UpdateToken("  ", "eastasia");
            Assert.Equal("", PlayerPrefs.GetString("AZure_Speech_Token"));
            Assert.Equal("eastasia", PlayerPrefs.GetString("AZure_Speech_Local"));

            VITSResponse spoken = null;
            // Without a key, synthesis fails with an Authentication error, keeps token 3, gives no
            // path and writes no WAV anywhere under persistentDataPath.
            MicroTextToSpeakIns.Ins.RecognizeText(Text, 3, 0, r => spoken = r);
            Await(() => spoken);
            Assert.False(spoken.success);
            Assert.Null(spoken.filePath);
            Assert.Equal(3, spoken.token);
            Assert.Contains("Authentication", spoken.error);
            Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "*.wav", SearchOption.AllDirectories));

            var wav = Path.Combine(dataDir, "silence.wav");
            Microphone.Start(null, false, 1, 16000).SaveAsWav(wav);
            string heard = null;
            var ok = true;
            MicroSpeakToTextIns.Ins.RecognizeSpeech(wav, (s, b) => { heard = s; ok = b; });
            // Recognition without a key is refused the same way, with the error text and ok false.
            Assert.Contains("Authentication", Await(() => heard));
            Assert.False(ok);

            // With the user's own key the same silence is heard as nothing, not refused.
            MicroSpeachConfig.UpdateToken("user-key", "eastasia");
            heard = null;
            MicroSpeakToTextIns.Ins.RecognizeSpeech(wav, (s, b) => { heard = s; ok = b; });
            // ok stays false even when nothing is heard.
            Assert.Equal("", Await(() => heard));
            Assert.False(ok);
            // ClearToken removes the stored key entirely rather than emptying it.
            MicroSpeachConfig.ClearToken();
            Assert.False(PlayerPrefs.HasKey("AZure_Speech_Token"));
        }
    }
}
