/*
 * Keeps a conversation as an ordered list of messages tagged "system", "user" or "assistant", and
 * builds what gets posted. Init adds the prompt as the system entry. GetPostMessage sends the
 * whole list or, past a CountMessage size estimate, the first entry plus the newest ones.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace ChatGPTWrapper
{
    /// <summary>
    /// Chat source.
    /// </summary>
    public class Chat
    {
        /// <summary>
        /// Who's speech.
        /// </summary>
        public enum Speaker
        {
            User,
            ChatGPT,
        }

        /// <summary>
        /// Index 0 is kept when the list is trimmed, so Init must run before other entries are
        /// added.
        /// </summary>
        private List<Message> _currentChat = new List<Message>();

        public Chat()
        {
        }

        public void Init(string initialPrompt)
        {
            var firstMessage = new Message("system", initialPrompt);
            this._currentChat.Add(firstMessage);
        }

        /// <summary>
        /// Get current log. This is not deep copy.
        /// </summary>
        public List<Message> CurrentChat
        {
            get { return this._currentChat; }
        }

        public void AppendMessage(Speaker speaker, string text)
        {
            switch (speaker)
            {
                case Speaker.User:
                    var userMessage = new Message("user", text);
                    this._currentChat.Add(userMessage);
                    break;
                case Speaker.ChatGPT:
                    var systemMessage = new Message("assistant", text);
                    this._currentChat.Add(systemMessage);
                    break;
            }
        }

        /// <summary>
        /// Appends to the entries already present, then drops one trailing user entry if there is
        /// one.
        /// </summary>
        public void RestoreChat(List<Message> totalContent)
        {
            this._currentChat.AddRange(totalContent);
            this.RemoveRecentUser();
        }

        public string GetLeatestSystemContent()
        {
            return this._currentChat[this._currentChat.Count - 1].content;
        }

        /// <summary>
        /// Throws on an empty list, since the index becomes -1.
        /// </summary>
        public void RemoveRecentUser()
        {
            if (this._currentChat[this._currentChat.Count - 1].role == "user")
            {
                this._currentChat.RemoveAt(this._currentChat.Count - 1);
            }
        }


        /// <summary>
        /// Counts characters, not tokens: role "user" with content "Hello" gives 5 + 4 + 4 = 13.
        /// </summary>
        public int CountMessage()
        {
            var totalCount = 0;
            foreach (var message in this.CurrentChat)
            {
                totalCount += message.content.Length + message.role.Length + 4;
            }

            return totalCount;
        }

        public List<Message> GetPostMessage()
        {
            var totalCount = this.CountMessage();
            // 1024 * 2.5 is 2560; at or below that the live list itself is returned.
            if (totalCount > 1024 * 2.5)
            {
                Debug.LogError("limited message token:" + totalCount);
                return this.GetLimitedPostMessage((int)(1024 * 2.5));
            }

            return this.CurrentChat;
        }

        /// <summary>
        /// Sums sizes from the newest entry back to index 1 and records where the sum first exceeds
        /// maxlimited, else i stays 1. The result is entry 0, then entries i to the end in order.
        /// </summary>
        private List<Message> GetLimitedPostMessage(int maxlimited)
        {
            var resMessageList = new List<Message>();
            var totalCount = 0;
            var i = 1;
            for (var k = this._currentChat.Count - 1; k > 0; k--)
            {
                totalCount += this._currentChat[k].content.Length + this._currentChat[k].role.Length + 4;
                if (totalCount > maxlimited)
                {
                    i = k;
                    break;
                }
            }

            resMessageList.Add(this._currentChat[0]);
            for (var k = i; k < this._currentChat.Count; k++)
            {
                resMessageList.Add(this._currentChat[k]);
            }

            return resMessageList;
        }
    }
}
