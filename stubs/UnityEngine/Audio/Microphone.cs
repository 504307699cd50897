// Stand-in for Unity's engine: Microphone, one device whose recording holds the samples of the WAV named by AUDIO_INPUT_WAV, or silence.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Microphone
    {
        public const string InputWavVariable = "AUDIO_INPUT_WAV";
        private const string DeviceName = "Stand-in Microphone";

        private static bool s_recording;
        private static bool s_loop;
        private static float s_startTime;
        private static AudioClip s_clip;

        public static string[] devices
        {
            get { return new[] { DeviceName }; }
        }

        private static bool IsDevice(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) || deviceName == DeviceName;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!IsDevice(deviceName))
            {
                Debug.LogError("Microphone: no device named " + deviceName);
                return null;
            }
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            var wav = Environment.GetEnvironmentVariable(InputWavVariable);
            if (!string.IsNullOrEmpty(wav))
            {
                try
                {
                    var data = global::WaveLoader.WavFormat.Read(File.ReadAllBytes(wav), out var channels, out var rate);
                    var samples = global::WaveLoader.WavFormat.Resample(global::WaveLoader.WavFormat.ToMono(data, channels), rate, frequency);
                    if (samples.Length > clip.samples)
                        Array.Resize(ref samples, clip.samples);
                    clip.SetData(samples, 0);
                }
                catch (Exception e)
                {
                    Debug.LogError("Microphone: cannot read " + wav + ": " + e.Message);
                }
            }
            s_clip = clip;
            s_loop = loop;
            s_startTime = Time.realtimeSinceStartup;
            s_recording = true;
            return clip;
        }

        public static void End(string deviceName)
        {
            if (IsDevice(deviceName))
                s_recording = false;
        }

        public static bool IsRecording(string deviceName)
        {
            if (!IsDevice(deviceName) || !s_recording || s_clip == null)
                return false;
            if (!s_loop && Time.realtimeSinceStartup - s_startTime >= s_clip.length)
                s_recording = false;
            return s_recording;
        }

        public static int GetPosition(string deviceName)
        {
            if (!IsRecording(deviceName))
                return 0;
            var pos = (long)((Time.realtimeSinceStartup - s_startTime) * s_clip.frequency);
            return (int)(pos % s_clip.samples);
        }
    }
}
