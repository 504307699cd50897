// Stand-in for speech itself: the tone code that the synthesis stand-ins write and the recognition stand-in reads back.
using System;
using System.Collections.Generic;
using System.Text;

namespace CognitiveServicesStandIn
{
    // Each UTF-16 unit of the text is four tones, one per hex digit (high first), each tone followed by a short silence.
    internal static class ToneSpeech
    {
        private const double ToneSeconds = 0.04;
        private const double GapSeconds = 0.01;
        private const double LeadSeconds = 0.1;
        private const float Amplitude = 0.5f;

        private static double Frequency(int digit)
        {
            return 500 + 150 * digit;
        }

        public static float[] Encode(string text, int sampleRate, double lengthScale = 1.0)
        {
            var tone = (int)(ToneSeconds * lengthScale * sampleRate);
            var gap = Math.Max(1, (int)(GapSeconds * lengthScale * sampleRate));
            var lead = (int)(LeadSeconds * sampleRate);
            var samples = new List<float>(new float[lead]);
            var ramp = Math.Max(1, sampleRate / 500);
            foreach (var ch in text ?? "")
            {
                for (var shift = 12; shift >= 0; shift -= 4)
                {
                    var f = Frequency((ch >> shift) & 0xF);
                    for (var i = 0; i < tone; i++)
                    {
                        var env = Math.Min(1.0, Math.Min(i, tone - 1 - i) / (double)ramp);
                        samples.Add((float)(Amplitude * env * Math.Sin(2 * Math.PI * f * i / sampleRate)));
                    }
                    samples.AddRange(new float[gap]);
                }
            }
            samples.AddRange(new float[lead]);
            return samples.ToArray();
        }

        // The text whose tones the audio carries; sound that is not a clean tone breaks the current character off.
        public static string Decode(float[] mono, int sampleRate)
        {
            var frame = Math.Max(1, sampleRate / 400);
            var text = new StringBuilder();
            var digits = new List<int>();
            var i = 0;
            while (i < mono.Length)
            {
                if (Rms(mono, i, frame) < 0.1)
                {
                    i += frame;
                    continue;
                }
                var start = i;
                while (i < mono.Length && Rms(mono, i, frame) >= 0.1)
                    i += frame;
                var end = Math.Min(i, mono.Length);
                var digit = end - start >= sampleRate / 100 ? Digit(mono, start, end, sampleRate) : -1;
                if (digit < 0)
                {
                    digits.Clear();
                    continue;
                }
                digits.Add(digit);
                if (digits.Count == 4)
                {
                    text.Append((char)(digits[0] << 12 | digits[1] << 8 | digits[2] << 4 | digits[3]));
                    digits.Clear();
                }
            }
            return text.ToString();
        }

        private static double Rms(float[] x, int start, int count)
        {
            var end = Math.Min(x.Length, start + count);
            double sum = 0;
            for (var i = start; i < end; i++)
                sum += x[i] * x[i];
            return end > start ? Math.Sqrt(sum / (end - start)) : 0;
        }

        private static int Digit(float[] x, int start, int end, int sampleRate)
        {
            var n = end - start;
            double energy = 0;
            for (var i = start; i < end; i++)
                energy += x[i] * x[i];
            int best = -1;
            double bestPower = 0;
            for (var d = 0; d < 16; d++)
            {
                var w = 2 * Math.PI * Frequency(d) / sampleRate;
                double re = 0, im = 0;
                for (var i = start; i < end; i++)
                {
                    re += x[i] * Math.Cos(w * (i - start));
                    im -= x[i] * Math.Sin(w * (i - start));
                }
                var power = (re * re + im * im) / (n / 2.0);
                if (power > bestPower)
                {
                    bestPower = power;
                    best = d;
                }
            }
            return bestPower >= 0.5 * energy ? best : -1;
        }
    }
}
