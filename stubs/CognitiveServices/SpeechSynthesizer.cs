// Stand-in for the Azure Speech SDK: SpeechSynthesizer, writing the text's tone code as a 16 kHz WAV; no key, no audio.
using System;
using System.IO;
using System.Threading.Tasks;
using CognitiveServicesStandIn;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechSynthesizer : IDisposable
    {
        private const int SampleRate = 16000;
        private readonly SpeechConfig _config;
        private readonly AudioConfig _audio;

        public SpeechSynthesizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            _config = speechConfig ?? throw new ArgumentNullException(nameof(speechConfig));
            _audio = audioConfig;
        }

        /// <summary>
        /// The SDK has the speech service synthesize a voice; this stub writes ToneSpeech tones at
        /// 16 kHz and never reads SpeechSynthesisVoiceName.
        /// </summary>
        public Task<SpeechSynthesisResult> SpeakTextAsync(string text)
        {
            return Task.Run(() =>
            {
                var refusal = _config.Refusal();
                if (refusal != null)
                    return new SpeechSynthesisResult { Reason = ResultReason.Canceled, cancellation = refusal };
                var wav = WaveLoader.WavFormat.Write16(ToneSpeech.Encode(text, SampleRate), 1, SampleRate);
                if (_audio?.outputFile != null)
                    File.WriteAllBytes(_audio.outputFile, wav);
                return new SpeechSynthesisResult { Reason = ResultReason.SynthesizingAudioCompleted, AudioData = wav };
            });
        }

        public void Dispose()
        {
        }
    }
}
