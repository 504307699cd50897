// Stand-in for WaveLoader's RIFF WAV codec: PCM 8/16/24/32-bit integer and 32-bit float in, 16-bit PCM out.
using System;
using System.IO;
using System.Text;

namespace WaveLoader
{
    internal static class WavFormat
    {
        // Interleaved samples in -1..1; throws InvalidDataException on anything that is not a readable WAV.
        public static float[] Read(byte[] bytes, out int channels, out int frequency)
        {
            if (bytes == null || bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                throw new InvalidDataException("not a RIFF WAVE file");
            int format = 0, bits = 0, blockAlign = 0;
            channels = 0;
            frequency = 0;
            var pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                var id = Encoding.ASCII.GetString(bytes, pos, 4);
                var size = BitConverter.ToInt32(bytes, pos + 4);
                var body = pos + 8;
                if (size < 0 || body + size > bytes.Length)
                    size = bytes.Length - body;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    frequency = BitConverter.ToInt32(bytes, body + 4);
                    blockAlign = BitConverter.ToUInt16(bytes, body + 12);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                    if (format == 0xFFFE && size >= 26)
                        format = BitConverter.ToUInt16(bytes, body + 24);
                }
                else if (id == "data")
                {
                    if (channels <= 0 || frequency <= 0 || bits == 0)
                        throw new InvalidDataException("data chunk before a valid fmt chunk");
                    return Samples(bytes, body, size, format, bits, Math.Max(blockAlign, channels * bits / 8), channels);
                }
                pos = body + size + (size & 1);
            }
            throw new InvalidDataException("no data chunk");
        }

        private static float[] Samples(byte[] b, int start, int size, int format, int bits, int blockAlign, int channels)
        {
            var bytesPer = bits / 8;
            var frames = size / blockAlign;
            var result = new float[frames * channels];
            for (var f = 0; f < frames; f++)
            {
                for (var c = 0; c < channels; c++)
                {
                    var p = start + f * blockAlign + c * bytesPer;
                    float v;
                    if (format == 3 && bits == 32)
                        v = BitConverter.ToSingle(b, p);
                    else if (format == 3 && bits == 64)
                        v = (float)BitConverter.ToDouble(b, p);
                    else if (format != 1)
                        throw new InvalidDataException("unsupported WAV format " + format);
                    else if (bits == 8)
                        v = (b[p] - 128) / 128f;
                    else if (bits == 16)
                        v = BitConverter.ToInt16(b, p) / 32768f;
                    else if (bits == 24)
                        v = ((b[p] << 8 | b[p + 1] << 16 | b[p + 2] << 24) >> 8) / 8388608f;
                    else if (bits == 32)
                        v = BitConverter.ToInt32(b, p) / 2147483648f;
                    else
                        throw new InvalidDataException("unsupported PCM bit depth " + bits);
                    result[f * channels + c] = v;
                }
            }
            return result;
        }

        public static byte[] Write16(float[] interleaved, int channels, int frequency)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                var dataSize = interleaved.Length * 2;
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + dataSize);
                w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)channels);
                w.Write(frequency);
                w.Write(frequency * channels * 2);
                w.Write((short)(channels * 2));
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataSize);
                foreach (var s in interleaved)
                    w.Write((short)Math.Round(Math.Clamp(s, -1f, 1f) * 32767f));
                w.Flush();
                return ms.ToArray();
            }
        }

        public static float[] ToMono(float[] interleaved, int channels)
        {
            if (channels == 1)
                return interleaved;
            var mono = new float[interleaved.Length / channels];
            for (var i = 0; i < mono.Length; i++)
            {
                float sum = 0;
                for (var c = 0; c < channels; c++)
                    sum += interleaved[i * channels + c];
                mono[i] = sum / channels;
            }
            return mono;
        }

        public static float[] Resample(float[] mono, int from, int to)
        {
            if (from == to || mono.Length == 0)
                return mono;
            var result = new float[(int)((long)mono.Length * to / from)];
            for (var i = 0; i < result.Length; i++)
            {
                var x = (double)i * from / to;
                var i0 = (int)x;
                var i1 = Math.Min(i0 + 1, mono.Length - 1);
                var t = (float)(x - i0);
                result[i] = mono[i0] * (1 - t) + mono[i1] * t;
            }
            return result;
        }
    }
}
