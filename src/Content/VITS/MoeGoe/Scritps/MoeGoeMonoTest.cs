/*
 * Test harness that drives a local MoeGoe controller from inspector toggles. Start builds
 * MoeGoeCtrlLocalImp from the exe, model and config paths and calls CheckModel; OnDestroy destroys
 * it. convert synthesizes text with speaker into a tick-stamped wav under Application.dataPath,
 * and audioConvert converts wavPath1 to that speaker. OnResponse plays each successful result.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using WaveLoader;

namespace Content.VITS.MoeGoe.Scritps
{
    public class MoeGoeMonoTest : MonoBehaviour
    {
        public bool convert;

        public string text = "我今天可能要晚到一会，五号线貌似出问题了，天通苑南排了长队不让进站，我去13号线时把脚扭了一下，有点严重，" +
                             "目前东直门这往二号线慢慢挪呢";

        /// <summary>
        /// Passed unchanged as the speaker id to both synthesis and conversion.
        /// </summary>
        public int speaker = 114;
        
        public string exe = @"C:\Users\admin\Downloads\MoeGoe\MoeGoe.exe";

        public string model = @"D:\BaiduNetdiskDownload\vits_model800\coverage\model\CN\model.pth";

        public string config = @"D:\BaiduNetdiskDownload\vits_model800\coverage\model\CN\config.json";
        
        private MoeGoeCtrlImp MoeGoeCtrlLocalImp;

        private void Start() {

            // 获取当前操作系统指定的字符集
            Encoding sysCharset = Encoding.Default;
            Debug.LogWarning("当前操作系统所指定的字符集为：" + sysCharset.EncodingName);
            MoeGoeCtrlLocalImp = new MoeGoeCtrlLocalImp(
                GETUTF8(exe),
                GETUTF8(model),
                GETUTF8(config));
            MoeGoeCtrlLocalImp.CheckModel();
        }

        private void OnDestroy() {
            MoeGoeCtrlLocalImp.Destroy();
        }

        private string GETUTF8(string chineseString) {
            // Returns its argument unchanged.
            return chineseString;
        }

        public bool audioConvert;
        public string wavPath1 = @"D:\BaiduNetdiskDownload\vits_model800\coverage\model\CN\萝莎莉娅.wav";
        private void Update()
        {
            if (convert) {
                convert = false;
                // DateTime.Now.Ticks gives each request its own file name, e.g. "114_<ticks>.wav"
                // for speaker 114.
                MoeGoeCtrlLocalImp.SaveAudio(
                    $"{Application.dataPath}/{speaker}_{DateTime.Now.Ticks}.wav", 
                    GETUTF8(text) ?? "",speaker,0, OnResponse);
            }

            if (audioConvert) {
                audioConvert = false;
                MoeGoeCtrlLocalImp.ConvertAudio(
                    $"{Application.dataPath}/{speaker}_{DateTime.Now.Ticks}.wav", 
                    wavPath1, speaker, 0, OnResponse);
            }
        }

        private void OnResponse(VITSResponse vitsResponse) {
            // Failed responses are ignored without logging.
            if (!vitsResponse.success) {
                return;
            }
            // Each success gets its own GameObject named after the wav file, so several results
            // can play at once.
            var go = new GameObject(Path.GetFileName(vitsResponse.filePath), typeof(AudioSource));
            var audio = go.GetComponent<AudioSource>();
            // Loads the clip from the file on disk at filePath.
            audio.clip = WaveLoader.WaveLoader.LoadAudioClip(vitsResponse.filePath,null, Path.GetFileName(vitsResponse.filePath));
            // Starts playback from the start of the clip.
            audio.time = 0;
            audio.Play();
        }
    }
}
