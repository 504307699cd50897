// Stand-in for the WaveLoader library: loads a WAV file (or its bytes) into an AudioClip, cached by path.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WaveLoader
{
    public static class WaveLoader
    {
        public static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        public static AudioClip LoadAudioClip(string path, byte[] bytes, string name)
        {
            if (!string.IsNullOrEmpty(path) && clips.TryGetValue(path, out var cached) && cached != null)
                return cached;
            try
            {
                var clip = Read(bytes ?? File.ReadAllBytes(path), name);
                if (!string.IsNullOrEmpty(path))
                    clips[path] = clip;
                return clip;
            }
            catch (Exception e)
            {
                Debug.LogError("WaveLoader: " + path + ": " + e.Message);
                return null;
            }
        }

        internal static AudioClip Read(byte[] bytes, string name)
        {
            var data = WavFormat.Read(bytes, out var channels, out var frequency);
            var clip = AudioClip.Create(name, Math.Max(1, data.Length / channels), channels, frequency, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
