// Stand-in for the Azure Speech SDK: AudioConfig, a WAV file to recognise or to synthesise into.
using System;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig : IDisposable
    {
        internal string inputFile;
        internal string outputFile;

        private AudioConfig()
        {
        }

        public static AudioConfig FromWavFileInput(string fileName)
        {
            return new AudioConfig { inputFile = fileName };
        }

        public static AudioConfig FromWavFileOutput(string fileName)
        {
            return new AudioConfig { outputFile = fileName };
        }

        public void Dispose()
        {
        }
    }
}
