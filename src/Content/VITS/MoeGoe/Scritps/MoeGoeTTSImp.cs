/*
 * Turns text into a wav file by driving a MoeGoe console program through CommandLine. GetStart
 * launches the exe with --escape, then writes the model and config paths. SaveAudio writes "t",
 * the scale-prefixed text, the speaker id, the output path and "y", then starts AsyncWait.
 * AsyncWait polls on a worker thread until the file exists and can be opened exclusively, or about
 * 100 seconds pass, then reports through onResponse. isSeeking limits the object to one job at a
 * time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Content.VITS.MoeGoe.Scritps
{
    public class MoeGoeTTSImp
    {
        /// <summary>
        /// Null before GetStart and after Destroy; ISReady reports exactly this.
        /// </summary>
        private CommandLine cmd;

        #region 文字转语音

        /// <summary>
        /// Set by SaveAudio and cleared by AsyncWait's worker thread. Clearing it from outside
        /// while a job is polling makes the loop return without error, so onResponse reports
        /// success.
        /// </summary>
        public bool isSeeking;

        /// <summary>
        /// Zero until ClearMode or UpdateLENGTHSCALE sets them.
        /// </summary>
        public decimal LENGTHSCALE;
        public decimal NOISESCALE;
        public decimal NOISESCALEW;
        public decimal F0SCALE;

        public void GetStart(string EXEPATH, string MODELPATH, string CONFIGPATH)
        {
            // Any running process is exited first, so only one program is driven per instance.
            if (cmd != null) {
                cmd.Exit();
                cmd = null;
            }
            cmd = new CommandLine();
            cmd.OutputHandler += Cmd_OutputHandler;
            cmd.OutputErrorHandler += Cmd_OutputErrorHandler;

            // Each Write sends one input line. The exe path is quoted so paths with spaces stay
            // one argument, and the model and config paths follow in that order.
            cmd.Write("\"" +  EXEPATH + "\" " + "--escape");
            cmd.Write(MODELPATH);
            cmd.Write(CONFIGPATH);

            void Cmd_OutputErrorHandler(CommandLine sender, string e)
            {
                Debug.LogError(e);
            }

            void Cmd_OutputHandler(CommandLine sender, string e)
            {
                Debug.LogWarning(e);
            }
        }

        public void SaveAudio(string filePath, 
                                string text, 
                                int speaker, 
                                long token, 
                                Action<VITSResponse> onResponse, 
                                bool needAddPrefix
        ) {
            // Both early returns skip onResponse, so the caller gets no callback.
            if (cmd == null) {
                Debug.LogError("cmd 已经销毁");
                return;
            }
            if (isSeeking) {
                Debug.LogError("文字转音频正在进行转换中");
                return;
            }
            
            //创建目录
            var fileDir = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(fileDir)) {
                Directory.CreateDirectory(fileDir);
            }
            //删除旧保存语音文件
            if (File.Exists(filePath)) {
                File.Delete(filePath);
            }
            //trim换行
            var speakTxt = text.Replace("\r", "").Replace("\n", "");

            //判断语音是什么语言
            if (needAddPrefix && !speakTxt.Contains("[ZH]") && !speakTxt.Contains("[JA]") && !speakTxt.Contains("[EN]")) {
                //如果这里需要识别中英日，不然其他语言都只能读取为numb
                if (JapaneseTextCheck.IsJapaneseNotChinese(speakTxt)) {
                    Debug.LogWarning("日文输入:" + speakTxt);
                    speakTxt = "[JA]" + speakTxt + "[JA]";
                } else if (JapaneseTextCheck.IsChinese(speakTxt)) {
                    Debug.LogWarning("中文输入:" + speakTxt);
                    speakTxt = "[ZH]" + speakTxt + "[ZH]";
                } else {
                    Debug.LogWarning("默认英文输入:" + speakTxt);
                    speakTxt = "[EN]" + speakTxt + "[EN]";
                }
            }

            TTS(speakTxt, speaker);
            cmd.Write(filePath);
            cmd.Write("y");
            // Set only after all answers are written, so a second SaveAudio during this job is
            // rejected.
            isSeeking = true;
            // Not awaited, so SaveAudio returns at once. The untagged text is passed on, so the
            // response carries the caller's original string.
            AsyncWait(filePath, text, token, onResponse);
        }

        private async Task AsyncWait(string filePath, 
                                        string text, 
                                        long token, 
                                        Action<VITSResponse> onResponse
        ) {
            var error = false;
            await Task.Run(() => {
                // The loop runs while the count is at most 1000, so a job times out after 1001
                // sleeps of 100 ms, about 100 seconds.
                var timoutCount = 0;
                do {
                    if (isSeeking) {
                        if (File.Exists(filePath) && IsWritten(filePath)) {
                            isSeeking = false;
                            Debug.LogWarning("save task done:" + filePath);
                            return;
                        } 
                        Thread.Sleep(100);
                        timoutCount++;
                    } else {
                        return;
                    }
                } while (timoutCount <= 1000);
                isSeeking = false;
                error = true;
                Debug.LogError("timeout:" + filePath);
            });
            
            // The code after the await resumes on the captured synchronization context, the Unity
            // main thread when started from there, so the callback can touch Unity objects.
            if (!error) {
                try
                {
                    // An exception from the success callback is logged here.
                    onResponse?.Invoke(new VITSResponse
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
            } else {
                // A timeout response has no filePath and its error is "timeout".
                onResponse?.Invoke(new VITSResponse
                {
                    content = text,
                    error="timeout",
                    token = token,
                    success = false
                });
            }
        }

        /// <summary>
        /// The file exists as soon as the process starts writing it; it is whole once it can be
        /// opened with no other handle on it.
        /// </summary>
        internal static bool IsWritten(string filePath) {
            try {
                using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                    return true;
                }
            } catch (IOException) {
                return false;
            }
        }

        /// <summary>
        /// With ClearMode values and "[EN]hi[EN]", the line is
        /// "[LENGTH=1][NOISE=0.667][NOISEW=0.8][EN]hi[EN]". string.Format uses the current culture,
        /// so a comma-decimal culture writes "0,667".
        /// </summary>
        private void TTS(string text, int speaker) {
            cmd.Write("t");
            cmd.Write(string.Format("[LENGTH={0}][NOISE={1}][NOISEW={2}]{3}", new object[]
            {
                LENGTHSCALE,
                NOISESCALE,
                NOISESCALEW,
                //替换换行符
                Regex.Replace(text, @"\r?\n"," ")
            }));
            cmd.Write(speaker.ToString());
        }

        /// <summary>
        /// F0SCALE is left unchanged; the new values take effect from the next SaveAudio.
        /// </summary>
        public void UpdateLENGTHSCALE(decimal _LENGTHSCALE, 
                                        decimal _NOISESCALE, 
                                        decimal _NOISESCALEW
        ) {
            LENGTHSCALE = _LENGTHSCALE;
            NOISESCALE = _NOISESCALE;
            NOISESCALEW = _NOISESCALEW;
        }

        /// <summary>
        /// Sets default scales: length 1, noise 0.667, noise width 0.8.
        /// </summary>
        public void ClearMode() {
            // 修改控制器量
            LENGTHSCALE = 1;
            NOISESCALE = 0.667m;
            NOISESCALEW = 0.8m;
            F0SCALE = 1.0m;
        }

        private void ClearHuberMode() {
            // 修改控制器量
            LENGTHSCALE = 1;
            NOISESCALE = 0.1m;
            NOISESCALEW = 0.1m;
            F0SCALE = 1.0m;
        }

        #endregion

        public bool ISReady() {
            return cmd != null;
        }

        /// <summary>
        /// Safe to call twice; after it, SaveAudio logs an error and returns without calling back.
        /// </summary>
        public void Destroy() {
            if (cmd != null) {
                cmd.Exit();
                cmd = null;
            }
        }
    }
}
