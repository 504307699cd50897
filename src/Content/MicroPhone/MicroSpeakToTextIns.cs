/*
 * Turns recorded speech into text with the Azure Speech SDK through a lazily made shared instance.
 * The AudioClip overload saves the clip as a WAV file, awaits the path overload on it and then
 * deletes the file, so the callback has already run when the file goes. The path overload runs one
 * recognition and reduces its result reason to the text and flag passed to the callback.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;

namespace Content.MicroPhone
{
    /// <summary>
    /// Azure speech to text. The callback gets (text, true) on success, or (error, false); it runs
    /// on the main thread.
    /// </summary>
    public class MicroSpeakToTextIns
    {
        static MicroSpeakToTextIns _ins;

        public static MicroSpeakToTextIns Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new MicroSpeakToTextIns();
                }
                return _ins;
            }
        }

        public async Task RecognizeSpeech(AudioClip clip, Action<string, bool> onResponse)
        {
            // 录音先存成wav，识别完删除
            var wavPath = Application.persistentDataPath + "/micro/record_" + DateTime.Now.Ticks + ".wav";
            // The clip is written to disk first because the recognizer reads from a WAV path, not
            // from the clip.
            clip.SaveAsWav(wavPath);
            await RecognizeSpeech(wavPath, onResponse);
            File.Delete(wavPath);
        }

        public async Task RecognizeSpeech(string wavPath, Action<string, bool> onResponse)
        {
            var config = MicroSpeachConfig.GetSpeechConfig();
            // Recognition is always for zh-CN, whatever language is spoken.
            config.SpeechRecognitionLanguage = "zh-CN";
            SpeechRecognitionResult result;
            using (var audioConfig = AudioConfig.FromWavFileInput(wavPath))
            using (var recognizer = new SpeechRecognizer(config, audioConfig))
            {
                // RecognizeOnceAsync returns after a single utterance, so only the first phrase of
                // a longer recording becomes text.
                result = await recognizer.RecognizeOnceAsync();
            }

            var text = "";
            var success = false;
            // Any other reason leaves the text empty and success false.
            switch (result.Reason)
            {
                case ResultReason.RecognizedSpeech:
                    text = result.Text;
                    success = true;
                    break;
                case ResultReason.NoMatch:
                    Debug.LogWarning("NOMATCH: Speech could not be recognized.");
                    break;
                case ResultReason.Canceled:
                    var cancellation = CancellationDetails.FromResult(result);
                    Debug.LogError($"CANCELED: Reason={cancellation.Reason} ErrorCode={cancellation.ErrorCode} ErrorDetails={cancellation.ErrorDetails}");
                    // On cancellation the error details become the text, with success still false.
                    text = cancellation.ErrorDetails;
                    break;
            }
            try
            {
                onResponse?.Invoke(text, success);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
