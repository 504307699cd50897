// Stand-in for Unity's engine: Microphone, two devices in one room whose sound is the WAV named by AUDIO_INPUT_WAV (or silence):
// it plays once, in engine time, from the first recording's start, and a recording holds the part that plays while it is open.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Microphone
    {
        public const string InputWavVariable = "AUDIO_INPUT_WAV";
        /// <summary>
        /// The device list is always these two fixed names in this stub, unlike Unity, which lists
        /// the capture devices present on the system.
        /// </summary>
        private static readonly string[] s_devices = { "Stand-in Microphone", "Stand-in Headset Microphone" };

        private static string s_device;
        private static bool s_loop;
        private static float s_startTime;
        private static AudioClip s_clip;
        private static long s_filled;
        private static float[] s_room;
        private static int s_roomRate;
        private static float s_roomStart;

        public static string[] devices
        {
            get { return (string[])s_devices.Clone(); }
        }

        private static bool IsDevice(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) || Array.IndexOf(s_devices, deviceName) >= 0;
        }

        private static bool IsOpen(string deviceName)
        {
            return s_device != null && (string.IsNullOrEmpty(deviceName) || deviceName == s_device);
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!IsDevice(deviceName))
            {
                Debug.LogError("Microphone: no device named " + deviceName);
                return null;
            }
            var clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            if (s_room == null)
            {
                var wav = Environment.GetEnvironmentVariable(InputWavVariable);
                s_room = new float[0];
                s_roomRate = frequency;
                s_roomStart = Time.time;
                if (!string.IsNullOrEmpty(wav))
                {
                    try
                    {
                        var data = global::WaveLoader.WavFormat.Read(File.ReadAllBytes(wav), out var channels, out var rate);
                        s_room = global::WaveLoader.WavFormat.Resample(global::WaveLoader.WavFormat.ToMono(data, channels), rate, frequency);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Microphone: cannot read " + wav + ": " + e.Message);
                    }
                }
            }
            s_clip = clip;
            s_loop = loop;
            s_startTime = Time.time;
            s_filled = 0;
            s_device = string.IsNullOrEmpty(deviceName) ? s_devices[0] : deviceName;
            return clip;
        }

        // Writes what the room has played since the last call into the open recording.
        private static void Hear()
        {
            // The clip is filled only when IsRecording, GetPosition or End calls this, so reading
            // the clip's data without those calls finds it stale, unlike Unity, where the device
            // writes into the clip as it records.
            var now = (long)((Time.time - s_startTime) * s_clip.frequency);
            if (!s_loop)
                now = Math.Min(now, s_clip.samples);
            if (now <= s_filled)
                return;
            var part = new float[Math.Min(now - s_filled, s_clip.samples)];
            var from = now - part.Length;
            for (var i = 0; i < part.Length; i++)
            {
                var t = (long)((s_startTime - s_roomStart + (double)(from + i) / s_clip.frequency) * s_roomRate);
                part[i] = t >= 0 && t < s_room.Length ? s_room[t] : 0f;
            }
            s_clip.SetData(part, (int)(from % s_clip.samples));
            s_filled = now;
        }

        // A new run: the room's sound will play again from the next recording's start.
        internal static void Reset()
        {
            s_room = null;
            s_device = null;
        }

        public static void End(string deviceName)
        {
            if (IsOpen(deviceName))
            {
                Hear();
                s_device = null;
            }
        }

        public static bool IsRecording(string deviceName)
        {
            if (!IsOpen(deviceName) || s_clip == null)
                return false;
            Hear();
            if (!s_loop && Time.time - s_startTime >= s_clip.length)
                s_device = null;
            return s_device != null;
        }

        public static int GetPosition(string deviceName)
        {
            if (!IsRecording(deviceName))
                return 0;
            var pos = (long)((Time.time - s_startTime) * s_clip.frequency);
            return (int)(pos % s_clip.samples);
        }
    }
}
