/*
 * Runs end-to-end tests of the chat robot against a local chat server that runs as a separate
 * dotnet process. ChatServerFixture is shared by every test in the class. It starts the server on
 * a port derived from the process id, records the server's output lines that start with "chat:" as
 * requests, and points the environment variable named by ChatGPTConfig.BaseUrlVariable at that
 * server. Each test instance opens the chat page through console commands and collects
 * GlobalInteraction messages with Listen. It drives the UI by typing into the input and stepping
 * frames with Host until a condition holds. On Dispose it restores the settings, waits for the
 * robot to go idle and unregisters its listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Content.ChatGPT;
using Content.ChatRobotCtrl;
using Content.Scritps;
using Content.Scritps.Commond;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public sealed class ChatServerFixture : IDisposable
    {
        /// <summary>
        /// Filled from the process's output-reader thread, so every access, including Count, takes
        /// a lock on this list.
        /// </summary>
        public readonly List<string> requests = new List<string>();
        private readonly Process _server;

        public ChatServerFixture()
        {
            // ProcessId % 800 is 0..799, so the port falls in 5100..5899. For example, process id
            // 12345 gives 345 and port 5445.
            var port = 5100 + Environment.ProcessId % 800;
            var dll = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/ChatServer/bin/Debug/net10.0/ChatServer.dll");
            _server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { RedirectStandardOutput = true });
            _server.OutputDataReceived += (s, e) =>
            {
                lock (requests)
                {
                    // Only lines starting with "chat:" are kept, so Count counts those and no
                    // other server output.
                    if (e.Data != null && e.Data.StartsWith("chat:"))
                        requests.Add(e.Data);
                }
            };
            _server.BeginOutputReadLine();
            Environment.SetEnvironmentVariable(ChatGPTConfig.BaseUrlVariable, "http://127.0.0.1:" + port + "/v1");
            // No readiness check is made; the tests start after a fixed one-second wait for the
            // server to begin listening.
            System.Threading.Thread.Sleep(1000);
        }

        public int Count
        {
            get
            {
                lock (requests)
                {
                    return requests.Count;
                }
            }
        }

        public void Dispose()
        {
            // xUnit disposes a class fixture once, after all tests of the class, so the server
            // lives for the whole class.
            _server.Kill();
        }
    }

    public class ChatRobotTests : ProgramTest, IClassFixture<ChatServerFixture>, IDisposable
    {
        private readonly ChatServerFixture _server;
        /// <summary>
        /// Kept so that Dispose can unregister each listener. Otherwise the lists of a finished
        /// test would keep filling during later tests.
        /// </summary>
        private readonly List<(GlobalInteractionMessageId, Func<object, object>)> _listeners = new List<(GlobalInteractionMessageId, Func<object, object>)>();

        /// <summary>
        /// xUnit makes a new instance per test, so the custom key, the MICRO speech type and the
        /// open chat page are set up before every test.
        /// </summary>
        public ChatRobotTests(ProgramFixture program, ChatServerFixture server) : base(program)
        {
            _server = server;
            ChatGPTConfig.SetCustomAPI("sk-local");
            TTSCtrl.TtsType = TTSType.MICRO;
            ShowChat();
        }

        private static ChatRobotDriverIns Driver => EnvInstanceCtrl.Instance._chatRobotDriverIns;

        // As the user opens it: right click for the menu, the chat bubble, then the full chat page.
        private static void ShowChat()
        {
            // The chat page can still be open from an earlier test. When the tree already shows
            // its input, the three clicks are skipped.
            if (ConsoleScreen.Execute("tree").Contains("AIAssistantMainPage/chatContentCtrl/input"))
                return;
            ConsoleScreen.Execute("mouse right 960 540");
            Host.RunFrames(3);
            ConsoleScreen.Execute("click OpenChatContent");
            Host.RunFrames(2);
            ConsoleScreen.Execute("click extendChat");
            Host.RunFrames(2);
        }

        private List<object> Listen(GlobalInteractionMessageId id)
        {
            var seen = new List<object>();
            // Returns null and only records the payload. The list handed back is live and grows as
            // messages arrive.
            Func<object, object> listener = o =>
            {
                seen.Add(o);
                return null;
            };
            GlobalInteraction.Register(id, listener);
            _listeners.Add((id, listener));
            return seen;
        }

        public void Dispose()
        {
            // Undoes what the tests change: the input type and the custom key. It then waits for
            // the robot to be able to switch mode, with no queued speech command and no chat video
            // left to speak, so the next test starts idle.
            Driver.SetInputType(ChatInputType.KeyPad);
            ChatGPTConfig.SetCustomAPI("sk-local");
            Assert.True(Host.RunUntil(() => Driver.CanSwitchMode() && !TTSProcessManager.Ins.HasCommond() && !Driver.HasTokenChatVideosToSpeak()));
            foreach (var (id, listener) in _listeners)
                GlobalInteraction.UnRegister(id, listener);
        }

        [Fact]
        public void TypedTextIsAnsweredByTheModelShownAndQueuedForSpeechThenTheRobotWaitsAgain()
        {
            var started = Listen(GlobalInteractionMessageId.AddChatAudioCommond);
            var replies = Listen(GlobalInteractionMessageId.EndReceiveTextFromChatGPT);

            ConsoleScreen.Execute("type chatContentCtrl/input 你好");
            // Waits both for the single reply and for the robot to become switchable again. Only
            // then are the speech command and the shown text checked.
            Assert.True(Host.RunUntil(() => replies.Count == 1 && Driver.CanSwitchMode()));

            var reply = ((ReceiveTextFromChatGPT)replies[0]).content;
            // Checked by prefix only: the local server's reply echoes the typed text and then
            // continues with a varying part.
            Assert.StartsWith("你说：你好。这是你的第", reply);
            Assert.Equal(3, ((StartChatVideoProocess)started[0]).maxContentCount);
            Assert.Contains("<color=#FFF4C4>" + reply + "</color>", ConsoleScreen.Execute("tree"));
            Assert.Equal(reply, Driver._chatGptConversation.GetLeatestSystemContent());
        }

        [Fact]
        public void AnOpenCommandIsAskedOnceAndRunThenRememberedAndRun()
        {
            var opened = Path.Combine(program.dataDir, "opened");
            // Replaces the command for this app with a shell touch of a file in the data folder.
            // Running the command then shows up as that file appearing.
            SystemCMD.Ins.apps["浏览器"] = "touch '" + opened + "'";
            var before = _server.Count;

            ConsoleScreen.Execute("type chatContentCtrl/input 打开浏览器");
            Assert.True(Host.RunUntil(() => File.Exists(opened) && DictDataManager.Instance.GetSys().cacheCmds.ContainsKey("打开浏览器")));
            Assert.Equal("浏览器", DictDataManager.Instance.GetSys().cacheCmds["打开浏览器"]);
            Assert.True(Host.RunUntil(() => Driver.CanSwitchMode()));
            // The first request costs exactly one server call. The second, at the end, costs none,
            // because the remembered command in cacheCmds runs directly.
            Assert.Equal(before + 1, _server.Count);
            File.Delete(opened);

            ConsoleScreen.Execute("type chatContentCtrl/input 打开浏览器");
            Assert.True(Host.RunUntil(() => File.Exists(opened)));
            Assert.Equal(before + 1, _server.Count);
        }

        [Fact]
        public void ARefusedRequestIsRetriedAfterFiveSecondsInAutomaticChat()
        {
            var sent = Listen(GlobalInteractionMessageId.SendTextToChatGPT);
            var replies = Listen(GlobalInteractionMessageId.EndReceiveTextFromChatGPT);
            // With the custom key deleted the request is refused. The wait below checks that one
            // send happened and that the conversation went back to its earlier message count.
            ChatGPTConfig.DeleteCustomAPI();
            Driver.SetInputType(ChatInputType.AutoChatTarget);
            var messages = Driver._chatGptConversation.GetChatMessage().Count;

            ConsoleScreen.Execute("type chatContentCtrl/input 在吗");
            Assert.True(Host.RunUntil(() => sent.Count == 1 && Driver._chatGptConversation.GetChatMessage().Count == messages));
            Assert.Single(sent);

            ChatGPTConfig.SetCustomAPI("sk-local");
            Assert.True(Host.RunUntil(() => replies.Count == 1));
            // Restoring the key lets the retry go through: a second send, and two more messages in
            // the conversation, the question and its reply.
            Assert.Equal(2, sent.Count);
            Assert.Equal(messages + 2, Driver._chatGptConversation.GetChatMessage().Count);
        }

        [Fact]
        public void AReplyIsSpokenPieceByPieceEvenWhenTheEngineAnswersAtOnce()
        {
            TTSCtrl.TtsType = TTSType.MOEGOE;
            var posted = Listen(GlobalInteractionMessageId.PostChatVideo);

            TTSProcessManager.Ins.AddCommond(new TTSProcessCommond("你好，世界。再见", Driver.id, true, 0, "", TokenPlayType.ChatGPT));
            Host.RunFor(1f);

            // The text is split after each "，" and "。", giving three posts in order, each with an
            // empty wavPath. After one second of frames the speech queue is empty.
            Assert.Equal(new[] { "你好，", "世界。", "再见" }, posted.Cast<ChatVideo>().Select(v => v.content));
            Assert.All(posted.Cast<ChatVideo>(), v => Assert.Equal("", v.wavPath));
            Assert.False(TTSProcessManager.Ins.HasCommond());
        }
    }
}
