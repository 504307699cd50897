/*
 * Tracks which chat record is current and reads, writes, creates and renames it through
 * ChatLocalDataCtrl. The current name lives in a lazily created singleton and is mirrored to
 * PlayerPrefs under CurrentVRChatPath, so it survives a restart. Each change of current chat goes
 * through CacheChatName, which keeps the field and the saved preference in step.
 */
using System;
using UnityEngine;

namespace Content.Scritps
{
    public class ChatInsCtrl
    {
        static ChatInsCtrl _ctrl;
        private string curChatName;

        public static ChatInsCtrl instance
        {
            get
            {
                if (_ctrl == null)
                {
                    _ctrl = new ChatInsCtrl();
                }

                return _ctrl;
            }
        }

        public string GetCurrentChatContent()
        {
            // An empty in-memory name falls back to the value saved in PlayerPrefs, for example
            // after a restart.
            if (string.IsNullOrEmpty(curChatName))
            {
                curChatName = PlayerPrefs.GetString("CurrentVRChatPath", "");
            }

            // With no saved name either, a new empty record is created and made current, and empty
            // content is returned.
            if (string.IsNullOrEmpty(curChatName))
            {
                NewChatFile();
                return "";
            }
            else
            {
                // Returns null if the named file is no longer on disk.
                return ChatLocalDataCtrl.LoadFile(curChatName);
            }
        }

        public async void SaveCurChatPath(string content)
        {
            // Without a current chat, nothing is written.
            if (string.IsNullOrEmpty(curChatName))
            {
                return;
            }

            ChatLocalDataCtrl.WriteFile(curChatName, content);
        }

        private void CacheChatName(string s)
        {
            curChatName = s;
            Debug.LogWarning("cache file:" + s);
            PlayerPrefs.SetString("CurrentVRChatPath", s);
        }

        public void NewChatFile()
        {
            //默认再开启一个对话
            var d = DateTime.Now.Ticks.ToString();
            // The name is the current time in ticks, so new records get distinct, time-ordered
            // names. An empty file is written so the record shows in the list at once.
            ChatLocalDataCtrl.WriteFile(d, "");
            CacheChatName(d);
        }

        public string ChangeChatFile(string chatFile)
        {
            var content = ChatLocalDataCtrl.LoadFile(chatFile);
            // The name is cached even when the file is missing and the returned content is null.
            CacheChatName(chatFile);
            return content;
        }

        public void MoveChatFileName(string source, string target)
        {
            ChatLocalDataCtrl.MoveChatFileName(source, target);
            // A renamed current file stays current, so later saves go to the new name.
            if (source == curChatName)
            {
                CacheChatName(target);
            }
        }

        public string GetCurrentChatFile()
        {
            // Null or empty until a chat has been loaded or created.
            return this.curChatName;
        }
    }
}
