/*
 * Sends text-to-speech requests and speaker-list queries to one of two engines. The engine is
 * chosen by an integer stored in PlayerPrefs, so the choice lasts between sessions. If the stored
 * type matches neither branch, RecognizeText never calls its callback and GetSpeakders returns
 * null.
 */
using Content.MicroPhone;
using Content.VITS.MoeGoe.Scritps;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Content.Scritps
{
    /// <summary>
    /// 文字转声音控制器，封装TTS分发，统一对外接口
    /// </summary>
    public class TTSCtrl
    {
        public static TTSType TtsType
        {
            get
            {
                // Returns 0 when the key is unset; the cast does not check that the stored integer
                // is a defined enum value.
                return (TTSType)PlayerPrefs.GetInt("TTS_AUDIO_ENGINE", 0);
            }
            set
            {
                PlayerPrefs.SetInt("TTS_AUDIO_ENGINE", (int)value);
            }
        }

        public static void RecognizeText(string text, long token,int speaker, Action<VITSResponse> action)
        {
            if (TtsType == TTSType.MOEGOE)
            {
                Main.moeGoeVITSMono.SendText2Audio(text, token, speaker, (response) =>
                {
                    // On failure the user sees a yes/no dialog whose answer is ignored, and the
                    // failed response is still passed to the caller so its own flow can finish.
                    if (!response.success)
                    {
                        UIPageCtrl.Instance.ShowYesAndNo(TextManager.GetText("路径配置错误，暂时不支持文字转语音，可以前往左上角设置界面配置AI语音引擎路径?"), TextManager.GetText("确定"), TextManager.GetText("取消"), (b) =>
                        {
                        });
                    }
                    action(response);
                });
            }
            else if (TtsType == TTSType.MICSOFT)
            {
                MicroTextToSpeakIns.Ins.RecognizeText(text, token,speaker, action);
            }



        }

        /// <summary>
        /// n,gender 性别取决于TTSType
        /// </summary>
        public static List<string> GetSpeakders()
        {
            if (TtsType == TTSType.MOEGOE)
            {
                return Main.moeGoeVITSMono.GetSpeakders();
            }
            else if (TtsType == TTSType.MICSOFT)
            {
                return MicroTextToSpeakIns.Ins.GetSpeakders();
            }
            // Reached for any engine type other than the two handled, so callers must allow for
            // null.
            return null;
        }
    }
}
