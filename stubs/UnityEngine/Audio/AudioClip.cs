// Stand-in for Unity's engine: AudioClip, holding real interleaved samples.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data;
        private int _samples;
        private int _channels;
        private int _frequency;

        private AudioClip() : this(0, 1, 44100)
        {
        }

        private AudioClip(int samples, int channels, int frequency)
        {
            _samples = samples;
            _channels = channels;
            _frequency = frequency;
            _data = new float[samples * channels];
        }

        /// <summary>
        /// The stream flag is ignored: the samples are always held in memory, where GetData and
        /// SetData reach them.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0)
                throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0)
                throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0)
                throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip(lengthSamples, channels, frequency) { name = name };
        }

        public int samples
        {
            get { return _samples; }
        }

        public int channels
        {
            get { return _channels; }
        }

        public int frequency
        {
            get { return _frequency; }
        }

        public float length
        {
            get { return _frequency > 0 ? (float)_samples / _frequency : 0f; }
        }

        // Reads from offsetSamples on, wrapping round to the start of the clip as Unity does.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0)
                return false;
            var start = (offsetSamples * _channels) % _data.Length;
            if (start < 0)
                start += _data.Length;
            var count = Math.Min(data.Length, _data.Length);
            for (var i = 0; i < count; i++)
                data[i] = _data[(start + i) % _data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0)
                return false;
            var start = (offsetSamples * _channels) % _data.Length;
            if (start < 0)
                start += _data.Length;
            var count = Math.Min(data.Length, _data.Length);
            for (var i = 0; i < count; i++)
                _data[(start + i) % _data.Length] = data[i];
            return true;
        }
    }
}
