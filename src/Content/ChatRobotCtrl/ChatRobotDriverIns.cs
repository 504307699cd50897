/*
 * Drives one chat robot: a ChatGPTConversation, a ChatRobotFSMBaseCtrl ticked in Update, and a
 * queue of replies waiting to be spoken. ShowReply hands a reply to TTSProcessManager.
 * AddChatAudioCommond messages then open a TokenChat for this robot's id, and PostChatVideo
 * messages fill it with pieces matched by token. Update speaks the first TokenChat's pieces one at
 * a time whenever the audio source is idle, and drops the entry once all of its expected pieces
 * have been played. StopSpeaking clears the request, the TTS queue, the pending pieces and the
 * playing sound together.
 */
using System.Collections.Generic;
using System.IO;
using ChatGPTWrapper;
using Content.Scritps;
using Content.Scritps.Commond;
using UnityEngine;

namespace Content.ChatRobotCtrl
{
    /// <summary>
    /// One chat robot: its conversation and state machine, ticked each frame, and the speaking of
    /// its replies. Each reply's pieces are played in order on the avatar as their WAVs arrive;
    /// PlayAudioClipText tells the pages what is being said.
    /// </summary>
    public class ChatRobotDriverIns : MonoBehaviour
    {
        /// <summary>
        /// Progress of one reply's speech: start gives its token and expected piece count, videos
        /// holds the pieces in arrival order, played indexes the next piece to speak, and text
        /// gathers the arrived pieces' content.
        /// </summary>
        private class TokenChat
        {
            public StartChatVideoProocess start;
            public readonly List<ChatVideo> videos = new List<ChatVideo>();
            public int played;
            public string text = "";
        }

        public int id;
        public ChatGPTConversation _chatGptConversation = new ChatGPTConversation();

        private ChatRobotFSMBaseCtrl _ctrl;
        private readonly List<TokenChat> _tokenChats = new List<TokenChat>();
        private AudioSource _audioSource;

        public static ChatRobotDriverIns CreateIns(int id)
        {
            // Awake runs inside AddComponent, before id is set here; id is read only later, when
            // messages arrive.
            var driver = new GameObject("ChatRobotDriverIns_" + id).AddComponent<ChatRobotDriverIns>();
            driver.id = id;
            return driver;
        }

        private void Awake()
        {
            _ctrl = new ChatRobotFSMBaseCtrl(this);
            // Each registration is undone in OnDestroy, so a destroyed robot no longer receives
            // pieces.
            GlobalInteraction.Register(GlobalInteractionMessageId.AddChatAudioCommond, OnAddChatAudioCommond);
            GlobalInteraction.Register(GlobalInteractionMessageId.PostChatVideo, OnPostChatVideo);
        }

        private void OnDestroy()
        {
            GlobalInteraction.UnRegister(GlobalInteractionMessageId.AddChatAudioCommond, OnAddChatAudioCommond);
            GlobalInteraction.UnRegister(GlobalInteractionMessageId.PostChatVideo, OnPostChatVideo);
        }

        public void SetInputType(ChatInputType inputType)
        {
            _ctrl.inputType = inputType;
            // While the robot waits for input, it waits again with the new one.
            if (_ctrl.Current != null && _ctrl.Current.stateType == ChatRobotFSMBaseCtrlType.WaitInput)
            {
                StartWaitInput();
            }
        }

        public void SetSpeaker(in int speakerId)
        {
            _ctrl.speakerId = speakerId;
        }

        public int GetSpeakerId()
        {
            return _ctrl.speakerId;
        }

        public void StartWaitInput()
        {
            _ctrl.Goto(ChatRobotFSMBaseCtrlType.WaitInput);
        }

        public void StartWaitListener()
        {
            _ctrl.Goto(ChatRobotFSMBaseCtrlType.WaitListener);
        }

        /// <summary>
        /// Stops the reply being made and spoken, and closes the robot.
        /// </summary>
        public void StopChat()
        {
            StopSpeaking();
            _ctrl.Goto(ChatRobotFSMBaseCtrlType.Close);
        }

        /// <summary>
        /// Drops the reply being made and spoken, and waits for the next input.
        /// </summary>
        public void StopGenerateChat()
        {
            StopSpeaking();
            _ctrl.Goto(ChatRobotFSMBaseCtrlType.WaitInput);
        }

        private void StopSpeaking()
        {
            // Clearing _tokenChats along with the TTS queue means pieces still arriving from the
            // dropped reply find no entry in OnPostChatVideo and are ignored.
            _chatGptConversation.StopGenerate();
            TTSProcessManager.Ins.Clear();
            _tokenChats.Clear();
            if (_audioSource != null)
            {
                _audioSource.Stop();
            }
        }

        /// <summary>
        /// The mode changes only while the robot is waiting, not in the middle of a reply.
        /// </summary>
        public bool CanSwitchMode()
        {
            // Having no current state counts as Close.
            var state = _ctrl.Current == null ? ChatRobotFSMBaseCtrlType.Close : _ctrl.Current.stateType;
            return state == ChatRobotFSMBaseCtrlType.WaitInput || state == ChatRobotFSMBaseCtrlType.WaitListener
                || state == ChatRobotFSMBaseCtrlType.Close;
        }

        /// <summary>
        /// A reply is shown and queued for speech in this robot's voice.
        /// </summary>
        public void ShowReply(string content)
        {
            GlobalInteraction.Invoke(GlobalInteractionMessageId.EndReceiveTextFromChatGPT, new ReceiveTextFromChatGPT { content = content });
            GlobalInteraction.Invoke(GlobalInteractionMessageId.StartRecieveTextFromChatGPT, false);
            // The command carries this robot's id and voice; OnAddChatAudioCommond and
            // OnPostChatVideo accept the resulting pieces only when they name the same id.
            TTSProcessManager.Ins.AddCommond(new TTSProcessCommond(content, id, TTSProcessCommond.SplitText2AudioContent,
                _ctrl.speakerId, "", TokenPlayType.ChatGPT));
        }

        public bool HasTokenChatVideosToSpeak()
        {
            return _tokenChats.Count > 0;
        }

        private object OnAddChatAudioCommond(object obj)
        {
            var start = (StartChatVideoProocess)obj;
            // Other robots' replies are ignored, so each robot builds its own queue from the
            // shared messages.
            if (start.fromChatId == id)
            {
                _tokenChats.Add(new TokenChat { start = start });
            }
            return null;
        }

        private object OnPostChatVideo(object obj)
        {
            var video = (ChatVideo)obj;
            // A piece whose token has no open entry, for example after StopSpeaking cleared the
            // queue, is dropped.
            var chat = _tokenChats.Find(t => t.start.token == video.token && video.fromChatId == id);
            if (chat == null)
            {
                return null;
            }
            chat.videos.Add(video);
            chat.text += video.content;
            // With maxContentCount 3, this fires once, on the third piece, with the three contents
            // joined in arrival order.
            if (chat.videos.Count == chat.start.maxContentCount)
            {
                GlobalInteraction.Invoke(GlobalInteractionMessageId.PlayAudioClipText, new PlayAudioClipText
                {
                    chatContent = chat.text,
                    tokenPlayType = TokenPlayType.AllFileReady
                });
            }
            return null;
        }

        private void Update()
        {
            _ctrl.Tick(Time.deltaTime);
            // && binds before ||, so nothing happens while no reply is queued or while the current
            // piece still plays.
            if (_tokenChats.Count == 0 || _audioSource != null && _audioSource.isPlaying)
            {
                return;
            }
            var chat = _tokenChats[0];
            // With maxContentCount 3, pieces 0, 1 and 2 are spoken on successive idle frames as
            // they arrive; once played reaches 3, the entry is removed and the next reply starts
            // on a later frame. A count of 0 removes the entry at once.
            if (chat.played == chat.start.maxContentCount)
            {
                _tokenChats.RemoveAt(0);
                return;
            }
            // When played has caught up with the arrived pieces, the robot waits here for the next
            // one.
            if (chat.played < chat.videos.Count)
            {
                Speak(chat.videos[chat.played++]);
            }
        }

        private void Speak(ChatVideo video)
        {
            // Without a WAV the text is still reported, and because nothing is playing, the next
            // piece can follow on the next frame.
            if (!string.IsNullOrEmpty(video.wavPath) && File.Exists(video.wavPath))
            {
                var source = GetAudioSource();
                source.clip = WaveLoader.WaveLoader.LoadAudioClip(video.wavPath, null, Path.GetFileName(video.wavPath));
                source.Play();
            }
            GlobalInteraction.Invoke(GlobalInteractionMessageId.PlayAudioClipText, new PlayAudioClipText
            {
                chatContent = video.content,
                tokenPlayType = TokenPlayType.Voice
            });
        }

        /// <summary>
        /// The voice comes from the avatar on the home stage, or from the robot itself without one.
        /// </summary>
        private AudioSource GetAudioSource()
        {
            var avatar = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject();
            var target = avatar != null ? avatar : gameObject;
            // A new source is taken when the avatar changes or has been destroyed, so the voice
            // follows the current avatar.
            if (_audioSource == null || _audioSource.gameObject != target)
            {
                _audioSource = Util.AddMissingComponent<AudioSource>(target);
            }
            return _audioSource;
        }
    }
}
