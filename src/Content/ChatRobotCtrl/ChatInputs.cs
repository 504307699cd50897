/*
 * Each input is driven by its owner in order: Start hands it the callbacks, Tick runs once per
 * frame, and End undoes Start. Keypad and push-to-talk text arrive as GlobalInteraction messages
 * and another robot's speech as PostChatVideo posts. The audio inputs poll a looping microphone
 * clip, cut it into phrases by loudness and pass each phrase to speech recognition, whose text
 * comes back as a finished input.
 */
using System;
using Content.MicroPhone;
using UnityEngine;

namespace Content.ChatRobotCtrl
{
    /// <summary>
    /// A source of chat input: onFinal gets a finished text, onPartial a piece of one.
    /// </summary>
    public interface IInputImp
    {
        void Start(Action<ChatInputInfo> onFinal, Action<ChatInputInfo> onPartial);
        void Tick();
        void End();
    }

    public class EmptyInput : IInputImp
    {
        public void Start(Action<ChatInputInfo> onFinal, Action<ChatInputInfo> onPartial)
        {
        }

        public void Tick()
        {
        }

        public void End()
        {
        }
    }

    /// <summary>
    /// Text that a page raises under one message id, taken as a finished input.
    /// </summary>
    public class MessageInput : IInputImp
    {
        private readonly GlobalInteractionMessageId _id;
        private Action<ChatInputInfo> _onFinal;

        /// <summary>
        /// Protected, so each message id is bound through a subclass such as KeypadInput.
        /// </summary>
        protected MessageInput(GlobalInteractionMessageId id)
        {
            _id = id;
        }

        public void Start(Action<ChatInputInfo> onFinal, Action<ChatInputInfo> onPartial)
        {
            _onFinal = onFinal;
            GlobalInteraction.Register(_id, OnText);
        }

        private object OnText(object text)
        {
            _onFinal(new ChatInputInfo { content = (string)text });
            return null;
        }

        public void Tick()
        {
        }

        public void End()
        {
            // Unregisters the same method group that Start registered; delegates made from one
            // instance method compare equal, so the handler is found and removed.
            GlobalInteraction.UnRegister(_id, OnText);
        }
    }

    public class KeypadInput : MessageInput
    {
        public KeypadInput() : base(GlobalInteractionMessageId.ChatKeypadInputText)
        {
        }
    }

    public class ManualAudioInput : MessageInput
    {
        public ManualAudioInput() : base(GlobalInteractionMessageId.ChatManualAudioInputText)
        {
        }
    }

    /// <summary>
    /// What another robot says, as its pieces are posted; fromId is that robot's id. The desktop
    /// robot's own words are not heard.
    /// </summary>
    public class TargetChatInput : IInputImp
    {
        private Action<ChatInputInfo> _onFinal;

        public void Start(Action<ChatInputInfo> onFinal, Action<ChatInputInfo> onPartial)
        {
            _onFinal = onFinal;
            GlobalInteraction.Register(GlobalInteractionMessageId.PostChatVideo, OnPost);
        }

        private object OnPost(object obj)
        {
            var video = (Content.Scritps.Commond.ChatVideo)obj;
            // The id compared is that of the driver in EnvInstanceCtrl.Instance at the moment of
            // each post, not one fixed at Start.
            if (video.fromChatId != Content.Scritps.EnvInstanceCtrl.Instance._chatRobotDriverIns.id)
            {
                _onFinal(new ChatInputInfo { content = video.content, fromId = video.fromChatId });
            }
            return null;
        }

        public void Tick()
        {
        }

        public void End()
        {
            GlobalInteraction.UnRegister(GlobalInteractionMessageId.PostChatVideo, OnPost);
        }
    }

    /// <summary>
    /// Hands-free input: listens to the chosen microphone all the time. Sound above the threshold
    /// starts a phrase; a second of quiet ends it, and the phrase goes to speech recognition.
    /// </summary>
    public class AutoAudioInput : IInputImp
    {
        private const int Frequency = 16000;
        /// <summary>
        /// The clip is a 60-second ring of 16000 samples a second, 960000 samples per channel,
        /// which the microphone overwrites as it loops.
        /// </summary>
        private const int LengthSec = 60;
        private const float Threshold = 0.02f;
        private const float QuietSeconds = 1f;

        private Action<ChatInputInfo> _onFinal;
        private AudioClip _clip;
        private string _device;
        private int _readPos;
        /// <summary>
        /// -1 means no phrase is open; otherwise this holds the sample where the first loud chunk
        /// began.
        /// </summary>
        private int _phraseStart = -1;
        private float _quiet;

        public virtual void Start(Action<ChatInputInfo> onFinal, Action<ChatInputInfo> onPartial)
        {
            _onFinal = onFinal;
            GlobalInteraction.Register(GlobalInteractionMessageId.ChangeMicroPhone, OnChangeMicroPhone);
            StartMicrophone();
        }

        private object OnChangeMicroPhone(object name)
        {
            // The new device name is read from AudioSpeakConfig in StartMicrophone, not from the
            // message argument.
            StopMicrophone();
            StartMicrophone();
            return null;
        }

        private void StartMicrophone()
        {
            _device = AudioSpeakConfig.microPhoneName;
            _clip = Microphone.Start(_device, true, LengthSec, Frequency);
            // Reading restarts at 0, and any open phrase and quiet time are dropped along with the
            // old recording.
            _readPos = 0;
            _phraseStart = -1;
            _quiet = 0;
        }

        private void StopMicrophone()
        {
            Microphone.End(_device);
            _clip = null;
        }

        public void Tick()
        {
            if (_clip == null)
            {
                return;
            }
            var pos = Microphone.GetPosition(_device);
            // Adding the clip length before the modulo handles the wrap: with _readPos 959000 and
            // pos 1000 the count is (1000 - 959000 + 960000) % 960000 = 2000 new samples.
            var count = (pos - _readPos + _clip.samples) % _clip.samples;
            if (count == 0)
            {
                return;
            }
            var samples = new float[count * _clip.channels];
            _clip.GetData(samples, _readPos);
            var loud = false;
            // One sample above 0.02 in either direction makes the whole chunk loud.
            foreach (var s in samples)
            {
                if (Mathf.Abs(s) > Threshold)
                {
                    loud = true;
                    break;
                }
            }
            if (loud)
            {
                if (_phraseStart < 0)
                {
                    _phraseStart = _readPos;
                    // Announced once per phrase, when it opens, not on each loud chunk.
                    GlobalInteraction.Invoke(GlobalInteractionMessageId.ListenedSomeOneSpeak);
                }
                _quiet = 0;
            }
            else if (_phraseStart >= 0)
            {
                // Quiet is counted in seconds of samples rather than in frames: at 16000 Hz, 16
                // quiet chunks of 1000 samples reach the one second that closes the phrase. Any
                // loud chunk resets it.
                _quiet += (float)count / Frequency;
                if (_quiet >= QuietSeconds)
                {
                    // The phrase runs from its first loud chunk to the current position, so it
                    // includes the closing second of quiet.
                    Recognize(_phraseStart, pos);
                    _phraseStart = -1;
                }
            }
            _readPos = pos;
        }

        private void Recognize(int from, int to)
        {
            // Uses the same wrap as Tick; the copy becomes a short, non-streamed clip at the
            // microphone's rate and channel count.
            var length = (to - from + _clip.samples) % _clip.samples;
            var data = new float[length * _clip.channels];
            _clip.GetData(data, from);
            var phrase = AudioClip.Create("phrase", length, _clip.channels, _clip.frequency, false);
            phrase.SetData(data, 0);
            GlobalInteraction.Invoke(GlobalInteractionMessageId.TransSpeackToText);
            MicroSpeakToTextIns.Ins.RecognizeSpeech(phrase, (text, success) =>
            {
                if (success)
                {
                    // End clears _onFinal, so a result that comes back after the input has ended
                    // is dropped.
                    _onFinal?.Invoke(new ChatInputInfo { content = text });
                }
                else
                {
                    GlobalInteraction.Invoke(GlobalInteractionMessageId.SpeakToTextFailed);
                }
            });
        }

        public void End()
        {
            GlobalInteraction.UnRegister(GlobalInteractionMessageId.ChangeMicroPhone, OnChangeMicroPhone);
            _onFinal = null;
            StopMicrophone();
        }
    }

    /// <summary>
    /// Live mode: the microphone is heard the same way; each phrase heard is answered, and the input
    /// goes on listening.
    /// </summary>
    public class ListenerAudioInput : AutoAudioInput
    {
        public override void Start(Action<ChatInputInfo> onFinal, Action<ChatInputInfo> onPartial)
        {
            // Answer replaces the caller's onFinal, so heard phrases go straight to the driver's
            // conversation rather than back to the owner of this input.
            base.Start(Answer, onPartial);
        }

        private static void Answer(ChatInputInfo input)
        {
            var driver = Content.Scritps.EnvInstanceCtrl.Instance._chatRobotDriverIns;
            GlobalInteraction.Invoke(GlobalInteractionMessageId.InputBigText, input.content);
            GlobalInteraction.Invoke(GlobalInteractionMessageId.SendTextToChatGPT, input.content);
            // Replies are shown through the driver's ShowReply; errors are only logged, and
            // listening goes on either way.
            driver._chatGptConversation.SendToChatGPT(input.content, driver.ShowReply, error => Debug.LogError("ChatGPT error:" + error));
        }
    }
}
