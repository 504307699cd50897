/*
 * Records microphone input through one lazily created shared instance and hands a trimmed copy to
 * speech recognition. StartRecord discards any earlier clip and begins a non-looping capture of
 * clipLength seconds at 44100 Hz. EndRecord stops the device, copies the samples covering the
 * elapsed time into a new clip and passes it, with the callback, to the recognizer.
 */
using System;
using UnityEngine;

namespace Content.MicroPhone
{
    public class ManualMicroPhoneCtrl
    {
        static ManualMicroPhoneCtrl _instance;
        string microphoneName;

        AudioClip clip;
        int clipLength = 60;
        float levelThreshold = 0.05f;

        float startTime;

        public static ManualMicroPhoneCtrl Instance
        {
            get
            {
                if (_instance ==null)
                {
                    _instance = new ManualMicroPhoneCtrl();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        ManualMicroPhoneCtrl()
        {
        }

        public void StartRecord(int microIndex)
        {
            // The index must lie within Microphone.devices, or the lookup throws.
            microphoneName = Microphone.devices[microIndex];
            StartRecord(microphoneName);
        }

        public AudioClip StartRecord(string micro)
        {
            if (clip != null)
            {
                GameObject.Destroy(clip);
                clip = null;
            }

            microphoneName = micro;
            // EndRecord subtracts this to decide how many samples to keep.
            startTime = Time.realtimeSinceStartup;
            clip = Microphone.Start(microphoneName, false, clipLength, 44100);

            return clip;
        }

        public void EndRecord(Action<string, bool> onResponse)
        {
            // Does nothing until some StartRecord call has set a device name.
            if (string.IsNullOrEmpty(microphoneName) == true)
            {
                return;
            }
            Microphone.End(microphoneName);

            // Without a callback, the clip stays alive until the next StartRecord destroys it.
            if (onResponse !=null)
            {
                float record_time = Time.realtimeSinceStartup - startTime;
                // Elapsed wall-clock time sets the kept length; 2.5 s at 44100 Hz gives 110250
                // samples. The clip does not loop, so a longer hold keeps its first clipLength seconds.
                int recoredSample = Mathf.Min((int)(record_time * clip.frequency), clip.samples);

                var snapClip = AudioClip.Create("snapClip", recoredSample, clip.channels, clip.frequency, false);

                float[] samples = new float[recoredSample];
                clip.GetData(samples, 0);

                snapClip.SetData(samples, 0);
                GameObject.Destroy(clip);
                clip = null;

                MicroSpeakToTextIns.Ins.RecognizeSpeech(snapClip, onResponse);
            }
        }
    }
}
