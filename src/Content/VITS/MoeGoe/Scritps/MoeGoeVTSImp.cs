/*
 * Converts a source wav to another speaker's voice by driving a MoeGoe console program through
 * CommandLine. GetStart launches it with --escape and feeds the model and config paths.
 * ConvertAudio writes "v", the source path, origin speaker 0, the target speaker, the output path
 * and "y", sets isSeeking and starts AsyncWait. AsyncWait polls until the output exists and can be
 * opened exclusively through MoeGoeTTSImp.IsWritten, or until it times out, then calls back.
 * isSeeking permits one conversion at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;

namespace Content.VITS.MoeGoe.Scritps
{
    public class MoeGoeVTSImp
    {
        /// <summary>
        /// Null before GetStart and after Destroy; ConvertAudio checks it first.
        /// </summary>
        private CommandLine cmd;
        /// <summary>
        /// Set by ConvertAudio and cleared by the polling worker thread on completion or timeout.
        /// </summary>
        public bool isSeeking;

        public void GetStart(string EXEPATH, string MODELPATH, string CONFIGPATH) {
            // An existing process is exited first, so a restart replaces it.
            if (cmd != null) {
                cmd.Exit();
                cmd = null;
            }
            cmd = new CommandLine();
            cmd.OutputHandler += Cmd_OutputHandler;
            cmd.OutputErrorHandler += Cmd_OutputErrorHandler;

            cmd.Write("\"" + EXEPATH + "\" --escape");
            cmd.Write(MODELPATH);
            cmd.Write(CONFIGPATH);
        }

        public void Destroy() {
            // Safe to call more than once.
            if (cmd != null) {
                cmd.Exit();
                cmd = null;
            }
        }

        /// <summary>
        /// Program stderr lines are logged as errors and stdout lines as warnings.
        /// </summary>
        void Cmd_OutputErrorHandler(CommandLine sender, string e)
        {
            Debug.LogError(e);
        }

        void Cmd_OutputHandler(CommandLine sender, string e)
        {
            Debug.LogWarning(e);
        }

        public void ConvertAudio(
                                    string filePath, 
                                    string sourceFilePath, 
                                    int speaker, 
                                    long token, 
                                    Action<VITSResponse> resolveVits
        ) {
            // Both early returns skip resolveVits, so the caller gets no callback.
            if (cmd == null) {
                Debug.LogError("cmd 已经销毁");
                return;
            }
            if (isSeeking) {
                Debug.LogError("音频转音频正在进行转换中");
                return;
            }
            
            //创建目录
            var fileDir = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(fileDir)) {
                Directory.CreateDirectory(fileDir);
            }
            //删除旧保存语音文件
            if (File.Exists(filePath)) {
                // The old output is deleted so that the poll below only succeeds on a file from
                // this job.
                File.Delete(filePath);
            }
            
            // The origin speaker is always 0 here.
            VC(sourceFilePath, 0, speaker);
            cmd.Write(filePath);
            cmd.Write("y");
            // Set only after every answer is written.
            isSeeking = true;
            // Not awaited, so ConvertAudio returns immediately. The source path fills AsyncWait's
            // text parameter and so becomes the response's content.
            AsyncWait(filePath, sourceFilePath, token, resolveVits);
        }

        private async Task AsyncWait(string filePath, 
                                        string text, 
                                        long token, 
                                        Action<VITSResponse> onResponse
        ) {
            var error = false;
            await Task.Run(() => {
                var timoutCount = 0;
                // Polls every 100 ms for about 100 seconds; a file counts as success once it is
                // whole.
                do {
                    if (isSeeking) {
                        if (File.Exists(filePath) && MoeGoeTTSImp.IsWritten(filePath)) {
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
                // Reached only after the poll limit, so this path always reports a timeout.
                isSeeking = false;
                error = true;
                Debug.LogError("timeout:" + filePath);
            });
            
            // The code after the await resumes on the captured synchronization context before
            // calling back.
            if (!error) {
                try
                {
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
        /// The answers go out in a fixed order: the command "v", the source path, the origin
        /// speaker id, then the target speaker id.
        /// </summary>
        private void VC(string sourcePath, int origin, int target) {
            cmd.Write("v");
            cmd.Write(sourcePath);
            cmd.Write(origin.ToString());
            cmd.Write(target.ToString());
        }
    }
}
