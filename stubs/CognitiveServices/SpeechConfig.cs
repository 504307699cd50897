// Stand-in for the Azure Speech SDK: SpeechConfig, holding the key, region, language and voice.
namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechConfig
    {
        public string SubscriptionKey { get; private set; }
        public string Region { get; private set; }
        public string SpeechRecognitionLanguage { get; set; } = "en-US";
        public string SpeechSynthesisVoiceName { get; set; }

        private SpeechConfig()
        {
        }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
        {
            return new SpeechConfig { SubscriptionKey = subscriptionKey ?? "", Region = region ?? "" };
        }

        // No key, no service: the SDK's answer is a Canceled result with an authentication error.
        internal CancellationDetails Refusal()
        {
            if (!string.IsNullOrEmpty(SubscriptionKey))
                return null;
            return new CancellationDetails(CancellationReason.Error, CancellationErrorCode.AuthenticationFailure,
                "Authentication error (401): no subscription key. Please check subscription information and region name.");
        }
    }
}
