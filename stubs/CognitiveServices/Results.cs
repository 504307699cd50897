// Stand-in for the Azure Speech SDK: result reasons, results and cancellation details.
namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// Only four of the SDK's result reasons are here; the SDK's enum also has others, such as
    /// RecognizingSpeech and SynthesizingAudio.
    /// </summary>
    public enum ResultReason
    {
        NoMatch = 0,
        Canceled = 1,
        RecognizedSpeech = 3,
        SynthesizingAudioCompleted = 10
    }

    public enum CancellationReason
    {
        Error = 1,
        EndOfStream = 2
    }

    /// <summary>
    /// The SDK's enum has more codes, such as ConnectionFailure and ServiceTimeout; this stub has
    /// only these four.
    /// </summary>
    public enum CancellationErrorCode
    {
        NoError = 0,
        AuthenticationFailure = 1,
        BadRequest = 2,
        ServiceError = 6
    }

    public class CancellationDetails
    {
        public CancellationReason Reason { get; }
        public CancellationErrorCode ErrorCode { get; }
        public string ErrorDetails { get; }

        internal CancellationDetails(CancellationReason reason, CancellationErrorCode errorCode, string errorDetails)
        {
            Reason = reason;
            ErrorCode = errorCode;
            ErrorDetails = errorDetails;
        }

        public static CancellationDetails FromResult(SpeechRecognitionResult result)
        {
            return result.cancellation;
        }
    }

    public class SpeechSynthesisCancellationDetails
    {
        public CancellationReason Reason { get; }
        public CancellationErrorCode ErrorCode { get; }
        public string ErrorDetails { get; }

        private SpeechSynthesisCancellationDetails(CancellationDetails d)
        {
            Reason = d.Reason;
            ErrorCode = d.ErrorCode;
            ErrorDetails = d.ErrorDetails;
        }

        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result)
        {
            return result.cancellation == null ? null : new SpeechSynthesisCancellationDetails(result.cancellation);
        }
    }

    public class SpeechRecognitionResult
    {
        internal CancellationDetails cancellation;

        public ResultReason Reason { get; internal set; }
        public string Text { get; internal set; } = "";
    }

    public class SpeechSynthesisResult
    {
        internal CancellationDetails cancellation;

        public ResultReason Reason { get; internal set; }
        public byte[] AudioData { get; internal set; } = new byte[0];
    }
}
