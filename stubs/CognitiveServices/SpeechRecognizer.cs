// Stand-in for the Azure Speech SDK: SpeechRecognizer, reading the tone code back from a WAV file; no key, no result.
using System;
using System.IO;
using System.Threading.Tasks;
using CognitiveServicesStandIn;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechRecognizer : IDisposable
    {
        private readonly SpeechConfig _config;
        private readonly AudioConfig _audio;

        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            _config = speechConfig ?? throw new ArgumentNullException(nameof(speechConfig));
            _audio = audioConfig;
        }

        /// <summary>
        /// Unlike the SDK, which sends the audio to the speech service, this stub decodes
        /// ToneSpeech tones from the WAV file locally.
        /// </summary>
        public Task<SpeechRecognitionResult> RecognizeOnceAsync()
        {
            return Task.Run(() =>
            {
                var refusal = _config.Refusal();
                if (refusal != null)
                    return new SpeechRecognitionResult { Reason = ResultReason.Canceled, cancellation = refusal };
                try
                {
                    var data = WaveLoader.WavFormat.Read(File.ReadAllBytes(_audio.inputFile), out var channels, out var rate);
                    var text = ToneSpeech.Decode(WaveLoader.WavFormat.ToMono(data, channels), rate);
                    return new SpeechRecognitionResult { Reason = text.Length > 0 ? ResultReason.RecognizedSpeech : ResultReason.NoMatch, Text = text };
                }
                catch (Exception e)
                {
                    return new SpeechRecognitionResult
                    {
                        Reason = ResultReason.Canceled,
                        cancellation = new CancellationDetails(CancellationReason.Error, CancellationErrorCode.BadRequest, e.Message)
                    };
                }
            });
        }

        public void Dispose()
        {
        }
    }
}
