/*
 * Turns a chat reply into a series of speech requests and posts each result as a ChatVideo
 * message. TTSProcessCommond holds one reply, either split into pieces at full-width commas,
 * full-width full stops and newlines or kept whole. It sends the pieces to TTSCtrl one at a time,
 * and each response triggers the next request. TTSProcessManager is a lazily created singleton
 * that queues commands, runs them one by one from Update, and ends each once its isOver flag is
 * set. A command's tick-based contentToken ties responses and posted messages to it, and
 * EndProcess zeroes it so late responses drop out.
 */
using Content;
using Content.VITS.MoeGoe.Scritps;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Content.Scritps.Commond
{
    public class TTSProcessCommond
    {
        /// <summary>
        /// Creation time in ticks. It is matched against each speech response and stamped on every
        /// posted message, and EndProcess sets it to 0.
        /// </summary>
        public long contentToken;
        /// <summary>
        /// Set when every piece is done, on a token mismatch, for a text-only post, or by
        /// EndProcess. The manager polls it each frame.
        /// </summary>
        public bool isOver;
        /// <summary>
        /// Pieces still waiting for speech; ProcessContent takes them from the front.
        /// </summary>
        public List<string> contents = new List<string>();
        public int chatId;
        public string animAction;
        public ChatRobotCtrl.TokenPlayType tokenPlayType;
        /// <summary>
        /// Zero-width lookbehind: Regex.Split cuts right after each full-width comma, full-width
        /// full stop or newline, so each mark stays at the end of the piece before it.
        /// </summary>
        public static readonly string pattern = @"(?<=[，。\n])";

        public static bool SplitText2AudioContent=true;

        public static int Text2AudioSpeakerId = 0;
        /// <summary>
        /// Speaker passed to TTSCtrl. A negative value makes ProcessContent post the text without
        /// requesting audio.
        /// </summary>
        private int speakderId=1;
        /// <summary>
        /// Rules for the pieces: empty ones are skipped; single characters and " \n" are appended
        /// to the previous piece; with none yet, a single character starts one and " \n" is
        /// dropped. Text with no marks stays as one piece.
        /// </summary>
        private List<string> SplitContent(string arg0)
        {
            List<string> str = new List<string>(10);
            // For "好的，是。\n" the cuts give "好的，", "是。", "\n" and a trailing "" after the last mark.
            // The "" is skipped and the lone "\n" joins the previous piece, leaving "好的，" and
            // "是。\n".
            string[] tempStr = Regex.Split(arg0, pattern);
            for (int i = 0; i < tempStr.Length; i++)
            {
                if (tempStr[i].Length == 0) continue;

                if (tempStr[i].Length == 1)
                {
                    if (str.Count > 0)
                    {
                        str[str.Count - 1] += tempStr[i];
                    }
                    else
                    {
                        str.Add(tempStr[i]);
                    }
                }
                else if (tempStr[i] == " \n")
                {
                    if (str.Count > 0)
                    {
                       str[str.Count - 1]+= tempStr[i];
                    }
                }
                else
                {
                    str.Add(tempStr[i]);
                }
            }

            return str;
        }

        /// <summary>
        /// With split false, or for text with no marks, the reply becomes a single piece. The piece
        /// count built here is what AddCommond reports as maxContentCount.
        /// </summary>
        public TTSProcessCommond(string infos, int _chatId, bool split, int speakderId, string _animAction, ChatRobotCtrl.TokenPlayType _tokenPlayType)
        {
            tokenPlayType = _tokenPlayType;
            animAction = _animAction;
            chatId = _chatId;
            this.speakderId = speakderId;
            contentToken = DateTime.Now.Ticks;
            if (split)
            {
                contents = SplitContent(infos);
            }
            else
            {
                contents.Clear();
                contents.Add(infos);
            }
        }

        /// <summary>
        /// Text-only command: speaker -1 makes StartProcess post the whole text once, with an empty
        /// wavPath, and finish at once; animAction stays null.
        /// </summary>
        public TTSProcessCommond(string infos, int _chatId, ChatRobotCtrl.TokenPlayType _tokenPlayType)
        {
            tokenPlayType = _tokenPlayType;
            chatId = _chatId;
            speakderId = -1;
            contentToken = DateTime.Now.Ticks;
            contents.Clear();
            contents.Add(infos);
        }

        /// <summary>
        /// Starts the request chain; every later step runs from OnvitsResponse callbacks rather
        /// than from here.
        /// </summary>
        public void StartProcess()
        {
            //处理
            isOver = false;
            ProcessContent();
        }

        /// <summary>
        /// Called by the manager after IsOver turns true, or by RemoveCommond and Clear to cancel.
        /// Zeroing the token and clearing the pieces make any response still in flight stop at the
        /// isOver check.
        /// </summary>
        public void EndProcess()
        {
            isOver = true;
            contents.Clear();
            contentToken = 0;
        }

        public bool IsOver()
        {
            return isOver;
        }

        private void OnvitsResponse(VITSResponse vitsResponse)
        {
            if (isOver)
            {
                Debug.LogError("已经被提前结束了:" + vitsResponse.content);
                return;
            }
            // The request was sent with contentToken, so a response carrying another token ends
            // this command without posting anything.
            if (vitsResponse.token != contentToken)
            {
                isOver = true;
                Debug.LogError("对话被打断了,不用继续处理这段了:" + vitsResponse.content);
                return;
            }
            if (vitsResponse.success)
            {
                //广播下处理好了，可以开始播放这句话和口型动作
                GlobalInteraction.Invoke(GlobalInteractionMessageId.PostChatVideo, new ChatVideo
                {
                    fromChatId = chatId,
                    token = contentToken,
                    content = vitsResponse.content,
                    wavPath = vitsResponse.filePath
                });

            }
            else
            {
                // A failed synthesis still posts the piece's text, with an empty wavPath, before
                // going on to the next piece.
                GlobalInteraction.Invoke(GlobalInteractionMessageId.PostChatVideo, new ChatVideo
                {
                    fromChatId = chatId,
                    token = contentToken,
                    content = vitsResponse.content,
                    wavPath = ""
                });
            }

            // The next piece is requested only after this one is posted, which keeps one request
            // in flight and the posts in order.
            ProcessContent();
        }

        private void ProcessContent()
        {
            // No pieces left: the manager sees isOver on its next Update and calls EndProcess.
            if (contents.Count == 0)
            {
                //处理结束
                isOver = true;
                Debug.LogWarning("处理完毕");
                return;
            }
            // Posts contents[0] without removing it and marks the command over, so no audio
            // request is made.
            if (speakderId < 0)
            {
                isOver = true;
                Debug.LogWarning("跳过直接释放文字");
                //广播下处理好了，可以开始播放这句话和口型动作
                GlobalInteraction.Invoke(GlobalInteractionMessageId.PostChatVideo, new ChatVideo
                {
                    fromChatId = chatId,
                    token = contentToken,
                    content = contents[0],
                    wavPath = ""
                });
            }
            else
            {
                // The piece is removed before the request is made, so a callback that comes back at
                // once goes on to the next piece.
                var content = contents[0];
                contents.RemoveAt(0);
                TTSCtrl.RecognizeText(content, contentToken, speakderId, OnvitsResponse);
            }
        }
    }

    //开始一个聊天回复，至少包含一个输出
    public class StartChatVideoProocess
    {
        public int fromChatId;
        public long token;
        /// <summary>
        /// Number of pieces the command held when it was queued.
        /// </summary>
        public int maxContentCount;
        public string animAction;

        public ChatRobotCtrl.TokenPlayType tokenPlayType;
    }
    //全部回复内容被解析出来了
    public class ChatVideoProocessDone
    {
        public int fromChatId;
        public long token;
    }

    /// <summary>
    /// One posted piece of a reply; wavPath is empty when no audio was produced for it.
    /// </summary>
    public class ChatVideo
    {
        public int fromChatId;
        public long token;
        public string content;
        public string wavPath;
        public string audioClip;//产生音频的时候存下来
    }

    public class TTSProcessManager : MonoBehaviour
    {
        /// <summary>
        /// Waiting commands in arrival order. The running command is held in currentProcessCommond,
        /// not here.
        /// </summary>
        public List<TTSProcessCommond> TtsProcessCommonds = new List<TTSProcessCommond>();

        /// <summary>
        /// On first access, creates a GameObject with this component and keeps it across scene
        /// loads with DontDestroyOnLoad.
        /// </summary>
        public static TTSProcessManager Ins
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("TTSProcessManager").AddComponent<TTSProcessManager>();
                    DontDestroyOnLoad(instance);
                }
                return instance;
            }
        }
        private static TTSProcessManager instance;

        public void AddCommond(TTSProcessCommond commond)
        {
            TtsProcessCommonds.Add(commond);
            // Announces the command when it is queued, before it starts, so listeners get its
            // token and piece count ahead of any ChatVideo for it.
            GlobalInteraction.Invoke(GlobalInteractionMessageId.AddChatAudioCommond, new StartChatVideoProocess
            {
                fromChatId = commond.chatId,
                maxContentCount = commond.contents.Count,
                token = commond.contentToken,
                animAction = commond.animAction,
                tokenPlayType = commond.tokenPlayType
            });
        }

        /// <summary>
        /// Command now running; at most one runs at a time.
        /// </summary>
        TTSProcessCommond currentProcessCommond = null;
        private void Update()
        {
            // Starting and finishing fall on different frames. A free slot takes and starts the
            // next command, and a later frame ends it once IsOver is true.
            if (currentProcessCommond == null)
            {
                //取下一个处理
                currentProcessCommond = GetNewProcess();
                if (currentProcessCommond != null)
                {
                    currentProcessCommond.StartProcess();
                }
            }
            else
            {
                if (currentProcessCommond.IsOver())
                {
                    currentProcessCommond.EndProcess();
                    currentProcessCommond = null;
                }
            }
        }

        /// <summary>
        /// Takes from the front, so commands run first in, first out. Returns null when none are
        /// waiting.
        /// </summary>
        private TTSProcessCommond GetNewProcess()
        {
            if (TtsProcessCommonds.Count > 0)
            {
                var temp = TtsProcessCommonds[0];
                TtsProcessCommonds.RemoveAt(0);
                return temp;
            }

            return null;
        }

        /// <summary>
        /// Cancels by token: the running command if it matches, otherwise the first queued match.
        /// An unknown token changes nothing.
        /// </summary>
        public void RemoveCommond(long token)
        {

            if(currentProcessCommond!=null && currentProcessCommond.contentToken == token)
            {
                Debug.LogError("remove tts commond:" + token);
                currentProcessCommond.EndProcess();
                currentProcessCommond = null;
            }
            else
            {
                int i = TtsProcessCommonds.FindIndex(obj => obj.contentToken == token);
                if(i >= 0)
                {
                    Debug.LogError("remove tts commond:" + token);
                    TTSProcessCommond temp = TtsProcessCommonds[i];
                    TtsProcessCommonds.RemoveAt(i);
                    temp.EndProcess();
                }
            }
        }

        /// <summary>
        /// Counts only queued commands, not the running one.
        /// </summary>
        public bool HasCommond()
        {
            return TtsProcessCommonds.Count > 0;
        }

        public void Clear()
        {
            if (currentProcessCommond != null)
            {
                currentProcessCommond.EndProcess();
            }

            currentProcessCommond = null;

            // Queued commands are dropped without EndProcess; they were never started.
            TtsProcessCommonds.Clear();
        }
    }
}
