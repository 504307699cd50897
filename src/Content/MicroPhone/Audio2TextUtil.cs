/*
 * Transcribes each .wav file in a directory that has no .txt of the same base name beside it yet,
 * one file at a time. ProcessTargetDir filters the files and awaits ProcessTargetFile for each.
 * ProcessTargetFile passes the path to MicroSpeakToTextIns.Ins.RecognizeSpeech and writes the
 * recognized text only when the callback's flag is true.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;
using Content.VITS.MoeGoe.Scritps;

namespace Content.MicroPhone
{
    public class Audio2TextUtil 
    {
        public static async Task ProcessTargetDir(string targetDir)
        {
            var files= Directory.GetFiles(targetDir);
            foreach (var file in files) {
                // The existing-.txt check lets a rerun skip files already transcribed. EndsWith is
                // case-sensitive here, so a name ending in ".WAV" is not picked up.
                if (file.EndsWith(".wav") 
                    && !File.Exists(Path.GetDirectoryName(file)+"/"+Path.GetFileNameWithoutExtension(file)+".txt")) {
                    Debug.LogWarning(file);
                    await ProcessTargetFile(file);
                }
            }
            // Logged only after every file has been awaited.
            Debug.LogError("转换完成");
        }

        private static async Task ProcessTargetFile(string file)
        {
            await MicroSpeakToTextIns.Ins.RecognizeSpeech(file, (s, b) =>
            {
                if (b) {
                    Debug.LogWarning(s);
                    File.WriteAllText(Path.GetDirectoryName(file)+"/"+Path.GetFileNameWithoutExtension(file)+".txt", s);
                }
            });
        }
    }
}
