using Microsoft.CognitiveServices.Speech;
using UnityEngine;

namespace Content.MicroPhone
{
    /// <summary>
    /// The user's own Azure Speech key and region, kept in PlayerPrefs. There is no built-in key:
    /// without one the Azure engine refuses.
    /// </summary>
    public class MicroSpeachConfig
    {
        private const string TokenKey = "AZure_Speech_Token";
        private const string LocalKey = "AZure_Speech_Local";

        public static void UpdateToken(string token, string local)
        {
            PlayerPrefs.SetString(TokenKey, (token ?? "").Trim());
            PlayerPrefs.SetString(LocalKey, (local ?? "").Trim());
            PlayerPrefs.Save();
        }

        public static void ClearToken()
        {
            PlayerPrefs.DeleteKey(TokenKey);
            PlayerPrefs.DeleteKey(LocalKey);
            PlayerPrefs.Save();
        }

        public static SpeechConfig GetSpeechConfig()
        {
            return SpeechConfig.FromSubscription(PlayerPrefs.GetString(TokenKey, ""), PlayerPrefs.GetString(LocalKey, ""));
        }
    }
}
