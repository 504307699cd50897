using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Content.Scritps;
using MoeGoeOnline;
using Newtonsoft.Json;
using UnityEngine;

namespace Content.VITS.MoeGoe.Scritps
{
    public class MoeGoeCtrlOnlineImp : MoeGoeCtrlImp {
        /// <summary>
        /// Static, so every instance shares one speaker list. It is empty until the first response,
        /// and each response replaces the list object, so a list returned earlier by GetSpeakers is
        /// not updated.
        /// </summary>
        private static List<string> _speakers = new ();
        private List<(string, string)> _reqHeaders;
        /// <summary>
        /// {0} takes the escaped, tagged text and {1} the speaker id.
        /// </summary>
        private string getUrl = "http://127.0.0.1:19333/moegoe_web?text={0}&id={1}&format=wav";
        private string getSpeakerUrl = "http://127.0.0.1:19333/moegoe_web_speaker";
        private readonly Requests _requests= new ();

        public MoeGoeCtrlOnlineImp() {
            CheckModel();
        }
        public void CheckModel() {
            // The headers are rebuilt on each call, before the request that uses them starts.
            _reqHeaders = new List<(string, string)>() {
                ("Content-Type", "application/json"),
            };
            CoroutineInstance.Instance.StartCoroutine(GetSpeakersRequest(getSpeakerUrl));
        }

        private IEnumerator GetSpeakersRequest(string speakerUrl) {
            Debug.LogWarning("get online moegoe speakers:");
            yield return _requests.GetReq(speakerUrl, (bytes,info) => {
                Debug.LogWarning("end online moegoe speakers:" + info.Length + " ");
                // Deserializes the response string as a JSON array of speaker names.
                _speakers= JsonConvert.DeserializeObject<List<string>>(info);
            }, s => {
                Debug.LogError("request error:" + s);
            }, _reqHeaders);
            
        }

        /// <summary>
        /// Returns as soon as the coroutine starts; the result arrives later through resolveVits on
        /// Unity's coroutine loop.
        /// </summary>
        public void SaveAudio(string filePath, string text, int speaker, long token, 
                                Action<VITSResponse> resolveVits) {
            //创建目录
            var fileDir = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(fileDir)) {
                Directory.CreateDirectory(fileDir);
            }
            //删除旧保存语音文件
            if (File.Exists(filePath)) {
                // The stale file is removed, so after a request any file at this path comes from
                // the new response.
                File.Delete(filePath);
            }
            var speakTxt = text;
            //判断语音是什么语言
            if (JapaneseTextCheck.IsJapaneseNotChinese(text)) {
                Debug.LogWarning("日文输入:" + text);
                speakTxt = "[JA]" + text + "[JA]";
            } else if (JapaneseTextCheck.IsChinese(text)) {
                Debug.LogWarning("中文输入:" + text);
                speakTxt = "[ZH]" + text + "[ZH]";
            } else {
                Debug.LogWarning("默认英文输入:" + text);
                speakTxt = "[EN]" + text + "[EN]";
            }
                    
            // The text is escaped for the query string.
            var getUrlContent = string.Format(getUrl, Uri.EscapeDataString(speakTxt), speaker);
            Debug.LogWarning("start online moegoe!" + getUrlContent);
            // The untagged text is passed on, so the response's content is the caller's original
            // string.
            CoroutineInstance.Instance.StartCoroutine(GetRequest(filePath, text, token, getUrlContent, resolveVits));
        }

        public void ConvertAudio(string filePath, 
                                    string sourceFile, 
                                    int speaker, 
                                    long token, 
                                    Action<VITSResponse> resolveVits
        ) {
        }

        private IEnumerator GetRequest(string filePath, 
                                        string text, 
                                        long token, 
                                        string getUrlContent, 
                                        Action<VITSResponse> resolveVits
        ) {
            yield return _requests.GetReq(getUrlContent, (bytes,info) => {
                Debug.LogWarning("end online moegoe:" + bytes.Length + " save path:"+filePath);
                // The file is written before the callback, so the callback can load it from
                // filePath.
                File.WriteAllBytes(filePath, bytes);
                // An exception from the caller's callback is logged and kept inside the request
                // callback.
                try
                {
                    resolveVits?.Invoke(new VITSResponse
                    {
                        filePath = filePath,
                        content = text,
                        token = token,
                        success = true
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }, error => {
                Debug.LogError("request error:" + error);
                try
                {
                    // A failure response has no filePath; error carries the request's error text.
                    resolveVits?.Invoke(new VITSResponse
                    {
                        error = error,
                        content = text,
                        token = token,
                        success = false
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }, _reqHeaders);
        }

        public List<string> GetSpeakers() {
            return _speakers;
        }

        /// <summary>
        /// The path argument is ignored; each setter only refetches the speaker list.
        /// </summary>
        public void SetModelPath(string path) {
            CheckModel();
        }

        public void SetConfigPath(string path) {
            CheckModel();
        }

        public void SetEXEPath(string path) {
            CheckModel();
        }

        public string GetModelPath() {
            return "";
        }

        public string GetConfigPath() {
            return "";
        }

        public string GetEXEPath() {
            return "";
        }

        public bool IsEnvReady() {
            return true;
        }

        public void Destroy() {
            
        }

        public MoeGoeTTSImp GetMoeGoeTTSImp()
        {
            return null;
        }

        public MoeGoeVTSImp MoeGoeVTSImp() {
            return null;
        }
    }
}
