/*
 * Drives the chat feature end to end. Two tests start the program and work the UI through console
 * commands, each of which should reply with an empty string. The third test calls ChatInsCtrl
 * directly to create, rename and switch chat files, which are kept under chat_records in the
 * persistent data folder.
 */
using System.IO;
using System.Linq;
using Content.ChatGPT;
using Content.Scritps;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds one ChatServerFixture for this class and shares it across all of its tests.
    /// </summary>
    public class ChatTests : EngineTest, IClassFixture<ChatServerFixture>
    {
        [Fact]
        public void AChatIsInTheChatFileAfterQuit()
        {
            StartProgram();
            ChatGPTConfig.SetCustomAPI("sk-local");
            // The waits give each page time to appear before the next click reaches it.
            foreach (var line in new[] { "mouse right 960 540", "wait 0.1", "click OpenChatContent", "wait 0.1", "click extendChat", "wait 0.5", "type chatContentCtrl/input 你好" })
                Assert.Equal("", ConsoleScreen.Execute(line));
            var conversation = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation;
            // Waits for a third message after the typed line; if it never arrives, RunUntil
            // returns false and the test fails.
            Assert.True(Host.RunUntil(() => conversation.GetChatMessage().Count == 3));

            Host.Quit();
            // Single throws unless exactly one chat record exists, so this also checks that only
            // one file was written.
            var saved = File.ReadAllText(Directory.GetFiles(dataDir + "/chat_records").Single());
            Assert.Contains("\"你好\"", saved);
            Assert.Contains("你说：你好", saved);
        }

        [Fact]
        public void ARenameInTheChatFileRowIsCancelledOrRefusedWhenLeftEmpty()
        {
            StartProgram();
            ChatInsCtrl.instance.NewChatFile();
            ConsoleScreen.Execute("mouse right 960 540");
            Host.RunFrames(3);
            Assert.Equal("", ConsoleScreen.Execute("click OpenChatRecord"));
            Host.Frame();
            var row = Object.FindObjectOfType<ChatFileItem>();
            var name = row.chatName;

            ConsoleScreen.Execute("click ChatFileItemPrefab(Clone)/editorBtn");
            row.InputField.text = "other";
            // Cancelling hides the input field and puts back the old name, dropping the typed one.
            Assert.Equal("", ConsoleScreen.Execute("click ChatFileItemPrefab(Clone)/calcleEditorBtn"));
            Assert.False(row.InputField.gameObject.activeSelf);
            Assert.Equal(name, row.InputField.text);

            ConsoleScreen.Execute("click ChatFileItemPrefab(Clone)/editorBtn");
            row.InputField.text = "";
            // An empty name on save is refused: the label, the current chat file and the stored
            // record all keep the old name.
            ConsoleScreen.Execute("click ChatFileItemPrefab(Clone)/saveBtn");
            Assert.Equal(name, row.Text.text);
            Assert.Equal(name, ChatInsCtrl.instance.GetCurrentChatFile());
            Assert.True(ChatLocalDataCtrl.ContainChat(name));
        }

        [Fact]
        public void ChatInsCtrlCreatesRenamesAndSelectsChatFiles()
        {
            var chats = ChatInsCtrl.instance;
            chats.NewChatFile();
            var first = chats.GetCurrentChatFile();
            chats.SaveCurChatPath("first chat");
            Assert.Equal("first chat", chats.GetCurrentChatContent());

            // Renaming the current file also moves the CurrentVRChatPath preference to the new
            // name and removes the old record.
            chats.MoveChatFileName(first, "renamed");
            Assert.Equal("renamed", PlayerPrefs.GetString("CurrentVRChatPath"));
            Assert.False(ChatLocalDataCtrl.ContainChat(first));
            chats.SaveCurChatPath("first chat, renamed");

            chats.NewChatFile();
            var second = chats.GetCurrentChatFile();
            // Renaming a file that is not current leaves the current file alone; that new file is
            // still empty, and there are two records, other and second.
            chats.MoveChatFileName("renamed", "other");
            Assert.Equal(second, chats.GetCurrentChatFile());
            Assert.Equal("", File.ReadAllText(Application.persistentDataPath + "/chat_records/" + chats.GetCurrentChatFile() + ".json"));
            Assert.Equal(2, ChatLocalDataCtrl.GetVChatFile().Count);

            Assert.Equal("first chat, renamed", chats.ChangeChatFile("other"));
            Assert.Equal("other", chats.GetCurrentChatFile());
        }
    }
}
