using System;
using UnityEngine;

namespace Content.ChatGPT
{
    /// <summary>
    /// Where chat requests go and with which key. The key is the user's own, kept in PlayerPrefs;
    /// the endpoint's base URL is read from the environment, so that a run can point it elsewhere.
    /// </summary>
    public static class ChatGPTConfig
    {
        public const string BaseUrlVariable = "CHATGPT_BASE_URL";
        public const string ForwardUrlVariable = "CHATGPT_FORWARD_URL";
        public const string DefaultBaseUrl = "https://api.openai.com/v1";
        public const string Model = "gpt-3.5-turbo";

        public static string APIKey
        {
            get { return PlayerPrefs.GetString("ChatGPT_APIKey", ""); }
        }

        /// <summary>
        /// With forwarding on, requests go to the forwarding endpoint when one is set.
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                var forward = Environment.GetEnvironmentVariable(ForwardUrlVariable);
                if (PlayerPrefs.GetInt("ChatGPT_ForwardRequest", 0) == 1 && !string.IsNullOrEmpty(forward))
                {
                    return forward.TrimEnd('/');
                }
                var url = Environment.GetEnvironmentVariable(BaseUrlVariable);
                return string.IsNullOrEmpty(url) ? DefaultBaseUrl : url.TrimEnd('/');
            }
        }

        public static void SetCustomAPI(string key)
        {
            PlayerPrefs.SetString("ChatGPT_APIKey", key.Trim());
        }

        public static void DeleteCustomAPI()
        {
            PlayerPrefs.DeleteKey("ChatGPT_APIKey");
        }

        public static void SETGPTForwardRequest(bool forward)
        {
            PlayerPrefs.SetInt("ChatGPT_ForwardRequest", forward ? 1 : 0);
        }
    }
}
