/*
 * MonoBehaviour front end for the local MoeGoe engine. Awake reads the exe, model and config paths
 * from PlayerPrefs, falls back to the inspector fields, and drops stored keys whose files no
 * longer exist. It then builds MoeGoeCtrlLocalImp and calls CheckModel. SendText2Audio derives a
 * dated, per-token output path and delegates. The path setters save to PlayerPrefs before
 * forwarding, and the other members pass straight through to the controller, which is destroyed
 * with the component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Content.Scritps;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Content.VITS.MoeGoe.Scritps
{
    public class MoeGoeVITSMono : MonoBehaviour
    {
        private MoeGoeCtrlImp _moeGoeCtrlLocalImp;
        
        public string exe = @"C:\Users\admin\Downloads\MoeGoe\MoeGoe.exe";

        public string model = @"D:\BaiduNetdiskDownload\vits_model800\coverage\model\CN\model.pth";

        public string config = @"D:\BaiduNetdiskDownload\vits_model800\coverage\model\CN\config.json";

        private void Awake() {
            // The local shadows the field. Example: if the stored exe was deleted from disk, the
            // key is removed and the inspector value is used, and that value itself is not checked
            // for existence.
            var exe = PlayerPrefs.GetString("AI_AUDIO_Engine_EXE", this.exe);
            if (!File.Exists(exe)) {
                PlayerPrefs.DeleteKey("AI_AUDIO_Engine_EXE");
                exe = this.exe;
            }
            var model = PlayerPrefs.GetString("AI_AUDIO_Engine_MODEL", this.model);
            if (!File.Exists(model)) {
                PlayerPrefs.DeleteKey("AI_AUDIO_Engine_MODEL");
                model = this.model;
            }
            var config = PlayerPrefs.GetString("AI_AUDIO_Engine_CONFIG", this.config);
            if (!File.Exists(config)) {
                PlayerPrefs.DeleteKey("AI_AUDIO_Engine_CONFIG");
                config = this.config;
            }
            // 获取当前操作系统指定的字符集
            Encoding sysCharset = Encoding.Default;
            Debug.LogWarning("当前操作系统所指定的字符集为：" + sysCharset.EncodingName);
            _moeGoeCtrlLocalImp = new MoeGoeCtrlLocalImp(exe, model, config);
            _moeGoeCtrlLocalImp.CheckModel();
        }

        public void SendText2Audio(string text
                                    , long token
                                    , int speaker
                                    , Action<VITSResponse> ResolveVITS
        ) {
            // When the environment is not ready, the callback runs synchronously with a failure
            // before any file work.
            if (!IsEnvReady()) {
                ResolveVITS.Invoke(new VITSResponse(){
                    success = false, 
                    error = "环境配置错误,暂不支持Moegoe语音", 
                    token = token, 
                    content = text
                });
                return;
            }
            //yy-MM-dd/token/speaker_ticks.wav
            var dateTime = DateTime.Now.ToString("yy-MM-dd");
            // Example: token 42 and speaker 3 give persistentDataPath +
            // "/vits/audios/<yy-MM-dd>/42/3_<ticks>.wav", with a two-digit year.
            var filePath = Application.persistentDataPath + $"/vits/audios/{dateTime}/{token}/{speaker}_{DateTime.Now.Ticks}.wav";
            _moeGoeCtrlLocalImp.SaveAudio(filePath, text, speaker, token, ResolveVITS);
        }

        public void ConvertAudio(string wavPath, long token, int speaker = 0)
        {
            var fileName = Path.GetFileNameWithoutExtension(wavPath);
            // The output name is the source file name, so repeating the same source, speaker and
            // token reuses the same path.
            var filePath = Application.persistentDataPath + $"/vits/convert_audios/{token}/{speaker}_{fileName}.wav";
            _moeGoeCtrlLocalImp.ConvertAudio(filePath, wavPath, speaker, token, OnCTSResolveVITS);
        }

        private void OnCTSResolveVITS(VITSResponse obj)
        {
        }

        public List<string> GetSpeakders() {
            // Returns null if Awake has not yet created the controller.
            return _moeGoeCtrlLocalImp?.GetSpeakers();
        }
        public void SetModelPath(string path) {
            // Saved first, so the next Awake picks this path up as long as the file exists.
            PlayerPrefs.SetString("AI_AUDIO_Engine_MODEL", path);
            _moeGoeCtrlLocalImp.SetModelPath(path);
        }

        public void SetConfigPath(string path) {
            PlayerPrefs.SetString("AI_AUDIO_Engine_CONFIG", path);
            _moeGoeCtrlLocalImp.SetConfigPath(path);
        }

        public void SetEXEPath(string path) {
            PlayerPrefs.SetString("AI_AUDIO_Engine_EXE", path);
            _moeGoeCtrlLocalImp.SetEXEPath(path);
        }

        public string GetModelPath() => _moeGoeCtrlLocalImp.GetModelPath() ;
        public string GetConfigPath() => _moeGoeCtrlLocalImp.GetConfigPath() ;
        public string GetEXEPath() => _moeGoeCtrlLocalImp.GetEXEPath() ;
        /// <summary>
        /// The online controller always reports ready; readiness otherwise depends on the
        /// controller in use.
        /// </summary>
        public bool IsEnvReady() => _moeGoeCtrlLocalImp.IsEnvReady();

        public MoeGoeTTSImp GetMoeGoeTTSImp()
        {
            return _moeGoeCtrlLocalImp.GetMoeGoeTTSImp();
        }

        public MoeGoeVTSImp GetMoeGoeVTSImp() {
            return _moeGoeCtrlLocalImp.MoeGoeVTSImp();
        }

        private void OnDestroy()
        {
            _moeGoeCtrlLocalImp.Destroy();
        }

        /// <summary>
        /// Needs a controller whose GetMoeGoeTTSImp is not null.
        /// </summary>
        public void UpdateLENGTHSCALE(decimal lengthScale, decimal noiseScale, decimal noiseScaleW) {
            _moeGoeCtrlLocalImp.GetMoeGoeTTSImp().UpdateLENGTHSCALE(lengthScale, noiseScale, noiseScaleW);
        }
    }
}
