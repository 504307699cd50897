using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Content.ChatGPT;
using Content.Scritps;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChatGPTWrapper
{
    /// <summary>
    /// One conversation with the chat-completions endpoint. Replies and errors come back on the
    /// thread that sent, which is Unity's main thread.
    /// </summary>
    public class ChatGPTConversation
    {
        public const string DefaultPrompt = "你是一个住在桌面上的虚拟少女助手，说话可爱，回答简短。";

        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        private Chat _chat;
        private CancellationTokenSource _sending;

        public ChatGPTConversation()
        {
            ResetChat("");
        }

        public void ResetChat(string prompt)
        {
            StopGenerate();
            _chat = new Chat();
            _chat.Init(string.IsNullOrEmpty(prompt) ? DefaultPrompt : prompt);
        }

        /// <summary>
        /// Restores a chat saved by GetCurrentChatContent; one with no messages starts anew.
        /// </summary>
        public void RestoreChat(string content)
        {
            var record = string.IsNullOrEmpty(content) ? null : JsonConvert.DeserializeObject<ChatLocalRecord>(content);
            if (record == null || record.Messages.Count == 0)
            {
                ResetChat("");
                return;
            }
            StopGenerate();
            _chat = new Chat();
            _chat.RestoreChat(record.Messages);
        }

        public string GetCurrentChatContent()
        {
            return JsonConvert.SerializeObject(new ChatLocalRecord { Messages = _chat.CurrentChat });
        }

        public List<Message> GetChatMessage()
        {
            return _chat.CurrentChat;
        }

        public string GetLeatestSystemContent()
        {
            return _chat.GetLeatestSystemContent();
        }

        /// <summary>
        /// The prompt can be changed until the first message after it.
        /// </summary>
        public bool CanFixedCurrentPrompt()
        {
            return _chat.CurrentChat.Count <= 1;
        }

        /// <summary>
        /// Adds the user's text and posts the chat. The reply is added as the assistant's; on an
        /// error the user's text is taken out again. A stopped request reports nothing.
        /// </summary>
        public async void SendToChatGPT(string text, Action<string> onReply, Action<string> onError)
        {
            StopGenerate();
            var sending = new CancellationTokenSource();
            _sending = sending;
            var chat = _chat;
            chat.AppendMessage(Chat.Speaker.User, text);
            string reply;
            try
            {
                reply = await Post(chat.GetPostMessage(), sending.Token);
            }
            catch (Exception e)
            {
                if (sending.IsCancellationRequested)
                {
                    return;
                }
                _sending = null;
                chat.RemoveRecentUser();
                onError(e.Message);
                return;
            }
            if (sending.IsCancellationRequested)
            {
                return;
            }
            _sending = null;
            chat.AppendMessage(Chat.Speaker.ChatGPT, reply);
            onReply(reply);
        }

        public void StopGenerate()
        {
            _sending?.Cancel();
            _sending = null;
        }

        /// <summary>
        /// POSTs {model, messages} with the user's key and gives choices[0].message.content.
        /// </summary>
        public static async Task<string> Post(List<Message> messages, CancellationToken cancel)
        {
            var body = JsonConvert.SerializeObject(new { model = ChatGPTConfig.Model, messages });
            var request = new HttpRequestMessage(HttpMethod.Post, ChatGPTConfig.BaseUrl + "/chat/completions")
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + ChatGPTConfig.APIKey);
            using (var response = await s_client.SendAsync(request, cancel))
            {
                var json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException((int)response.StatusCode + " " + json);
                }
                return (string)JObject.Parse(json)["choices"][0]["message"]["content"];
            }
        }
    }
}
