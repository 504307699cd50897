using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Content.VITS.MoeGoe.Scritps
{
    /// <summary>
    /// Implementation backed by a local MoeGoe.exe: one process for text to speech (MoeGoeTTSImp)
    /// and one for voice conversion (MoeGoeVTSImp). Speakers are the names in config.json.
    /// </summary>
    public class MoeGoeCtrlLocalImp : MoeGoeCtrlImp {
        private string exe;
        private string model;
        private string config;
        private readonly MoeGoeTTSImp _moeGoeTTSImp = new MoeGoeTTSImp();
        private readonly MoeGoeVTSImp _moeGoeVTSImp = new MoeGoeVTSImp();
        private List<string> _speakers = new List<string>();

        public MoeGoeCtrlLocalImp(string exe, string model, string config) {
            this.exe = exe;
            this.model = model;
            this.config = config;
            _moeGoeTTSImp.ClearMode();
        }

        /// <summary>
        /// Restarts both processes with the current paths and rereads the speakers; with a missing
        /// file nothing is started.
        /// </summary>
        public void CheckModel() {
            // Reset first, so a failed check leaves no speakers rather than those of the previous
            // config.
            _speakers = new List<string>();
            if (!IsEnvReady()) {
                Debug.LogError("MoeGoe环境配置错误:" + exe + " " + model + " " + config);
                // Stops the processes started for the previous paths, so none keeps running once a
                // file is missing.
                Destroy();
                return;
            }
            try {
                // A config without "speakers" leaves the list empty; a parse error, or a
                // "speakers" value that is not a list of strings, is logged and the processes
                // still start.
                var speakers = JObject.Parse(File.ReadAllText(config))["speakers"];
                if (speakers != null) {
                    _speakers = speakers.ToObject<List<string>>();
                }
            } catch (Exception e) {
                Debug.LogError("config.json 读取失败:" + e.Message);
            }
            // Both processes restart on every successful check, even when the speakers could not
            // be read.
            _moeGoeTTSImp.GetStart(exe, model, config);
            _moeGoeVTSImp.GetStart(exe, model, config);
        }

        public void SaveAudio(string filePath, string text, int speaker, long token, Action<VITSResponse> resolveVits) {
            _moeGoeTTSImp.SaveAudio(filePath, text, speaker, token, resolveVits, true);
        }

        public void ConvertAudio(string filePath, string sourceFile, int speaker, long token, Action<VITSResponse> resolveVits) {
            _moeGoeVTSImp.ConvertAudio(filePath, sourceFile, speaker, token, resolveVits);
        }

        public List<string> GetSpeakers() {
            // The list is replaced, not cleared, on each CheckModel, so a reference held by a
            // caller keeps the old speakers.
            return _speakers;
        }

        /// <summary>
        /// Each setter restarts at once; changing all three paths restarts three times, and a mixed
        /// old/new set of paths may fail the check and log an error.
        /// </summary>
        public void SetModelPath(string path) {
            model = path;
            CheckModel();
        }

        public void SetConfigPath(string path) {
            config = path;
            CheckModel();
        }

        public void SetEXEPath(string path) {
            exe = path;
            CheckModel();
        }

        public string GetModelPath() {
            return model;
        }

        public string GetConfigPath() {
            return config;
        }

        public string GetEXEPath() {
            return exe;
        }

        public bool IsEnvReady() {
            // File.Exists is false for a null or empty path and for a folder.
            return File.Exists(exe) && File.Exists(model) && File.Exists(config);
        }

        public void Destroy() {
            _moeGoeTTSImp.Destroy();
            _moeGoeVTSImp.Destroy();
        }

        public MoeGoeTTSImp GetMoeGoeTTSImp() {
            return _moeGoeTTSImp;
        }

        public MoeGoeVTSImp MoeGoeVTSImp() {
            return _moeGoeVTSImp;
        }
    }
}
