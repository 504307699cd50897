using System.IO;
using Content.Scritps;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChatTests : EngineTest
    {
        [Fact]
        public void ChatInsCtrlCreatesRenamesAndSelectsChatFiles()
        {
            var chats = ChatInsCtrl.instance;
            chats.NewChatFile();
            var first = chats.GetCurrentChatFile();
            chats.SaveCurChatPath("first chat");
            Assert.Equal("first chat", chats.GetCurrentChatContent());

            chats.MoveChatFileName(first, "renamed");
            Assert.Equal("renamed", PlayerPrefs.GetString("CurrentVRChatPath"));
            Assert.False(ChatLocalDataCtrl.ContainChat(first));
            chats.SaveCurChatPath("first chat, renamed");

            chats.NewChatFile();
            var second = chats.GetCurrentChatFile();
            chats.MoveChatFileName("renamed", "other");
            Assert.Equal(second, chats.GetCurrentChatFile());
            Assert.Equal("", File.ReadAllText(Application.persistentDataPath + "/chat_records/" + chats.GetCurrentChatFile() + ".json"));
            Assert.Equal(2, ChatLocalDataCtrl.GetVChatFile().Count);

            Assert.Equal("first chat, renamed", chats.ChangeChatFile("other"));
            Assert.Equal("other", chats.GetCurrentChatFile());
        }
    }
}
