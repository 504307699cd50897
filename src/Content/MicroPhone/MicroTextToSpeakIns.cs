/*
 * Turns text into speech with the Azure Speech SDK through a lazily made shared instance. Each
 * call picks a voice by index, synthesizes into a new WAV file grouped by day, token and speaker,
 * and wraps the outcome in a VITSResponse for the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Content.VITS.MoeGoe.Scritps;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;

namespace Content.MicroPhone
{
    /// <summary>
    /// Azure text to speech. Each request writes a WAV under persistentDataPath and answers with a
    /// VITSResponse on the main thread; the speaker is an index into the voice list.
    /// </summary>
    public class MicroTextToSpeakIns
    {
        static MicroTextToSpeakIns _ins;
        /// <summary>
        /// Token of the last request that raised the authentication notice; further failures with
        /// that same token raise nothing.
        /// </summary>
        long _noticeToken;

        public static MicroTextToSpeakIns Ins
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new MicroTextToSpeakIns();
                }
                return _ins;
            }
        }

        /// <summary>
        /// The list order fixes the speaker index, e.g. 1 selects zh-CN-YunxiNeural.
        /// </summary>
        private readonly List<string> speakers = new List<string>
        {
            "zh-CN-XiaoxiaoNeural",
            "zh-CN-YunxiNeural",
            "zh-CN-XiaoyiNeural",
            "zh-CN-YunjianNeural",
            "ja-JP-NanamiNeural",
            "en-US-JennyNeural",
        };

        public List<string> GetSpeakders()
        {
            // A copy, so callers cannot change the voice list.
            return new List<string>(speakers);
        }

        public async Task RecognizeText(string text, long token, int speaker, Action<VITSResponse> onResponse)
        {
            var config = MicroSpeachConfig.GetSpeechConfig();
            // An index outside the list falls back to voice 0, e.g. speaker 9 uses
            // zh-CN-XiaoxiaoNeural, while the file name still carries 9.
            config.SpeechSynthesisVoiceName = speakers[speaker >= 0 && speaker < speakers.Count ? speaker : 0];
            //yy-MM-dd/token/speaker_ticks.wav
            var dateTime = DateTime.Now.ToString("yy-MM-dd");
            var filePath = Application.persistentDataPath + $"/azure/audios/{dateTime}/{token}/{speaker}_{DateTime.Now.Ticks}.wav";
            // The day, token and speaker folders are made first, since the synthesizer writes its
            // output file into them.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            SpeechSynthesisResult result;
            using (var audioConfig = AudioConfig.FromWavFileOutput(filePath))
            using (var synthesizer = new SpeechSynthesizer(config, audioConfig))
            {
                result = await synthesizer.SpeakTextAsync(text);
            }

            var response = new VITSResponse
            {
                content = text,
                token = token,
            };
            // The path and success are set only when synthesis completed; otherwise the response
            // carries an error and no path.
            if (result.Reason == ResultReason.SynthesizingAudioCompleted)
            {
                response.filePath = filePath;
                response.success = true;
            }
            else
            {
                var cancellation = SpeechSynthesisCancellationDetails.FromResult(result);
                // Without cancellation details the reason name serves as the error text.
                response.error = cancellation?.ErrorDetails ?? result.Reason.ToString();
                Debug.LogError("CANCELED: " + response.error);
                // Without the user's own key the trial has ended: the chat pages show the notice, once a reply.
                if (cancellation?.ErrorCode == CancellationErrorCode.AuthenticationFailure && _noticeToken != token)
                {
                    _noticeToken = token;
                    GlobalInteraction.Invoke(GlobalInteractionMessageId.StartRecieveTextFromChatGPT, true);
                }
            }
            // An exception thrown by the callback is logged instead of faulting the returned task.
            try
            {
                onResponse?.Invoke(response);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
