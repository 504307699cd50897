/*
 * Exports an AudioClip to a 16-bit PCM WAV file, either synchronously or with the encoding and
 * writing moved to a worker task. Both public methods create the target directory, copy the clip's
 * interleaved float samples into an array and pass them to WriteWav. WriteWav writes a 44-byte
 * header with placeholder sizes, then the converted sample bytes, then seeks back to patch the two
 * size fields.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// UnityEngine.AudioClipの拡張メソッド郡
/// </summary>
public static class AudioClipExtensions {
    /// <summary>
    /// AudioClipをWAVファイルにエクスポートする
    /// </summary>
    public async static Task SaveAsWavASync(this AudioClip clip, string filePath) {
        //  ディレクトリが無い場合は作成する
        var dirpath = Path.GetDirectoryName(filePath);
        if (!Directory.Exists(dirpath)) {
            Directory.CreateDirectory(dirpath);
        }

        //  WAVデータを作る
        var clip_channels = (short)clip.channels;
        var clip_frequency = clip.frequency;
        var samples_length = clip.samples;
        // GetData fills interleaved frames, so the buffer needs one float per sample per channel;
        // a 2-channel clip of 1000 samples needs 2000 floats.
        var samples = new float[samples_length * clip_channels];
        clip.GetData(samples, 0);
        // The clip's data has already been read on the calling thread above, so only the header
        // writing and sample conversion run inside Task.Run.
        await Task.Run(() => {
            WriteWav(filePath, clip_channels, clip_frequency, samples);
        });
    }
    /// <summary>
    /// AudioClipをWAVファイルにエクスポートする
    /// </summary>
    public static void SaveAsWav(this AudioClip clip, string filePath) {
        //  ディレクトリが無い場合は作成する
        var dirpath = Path.GetDirectoryName(filePath);
        if (!Directory.Exists(dirpath)) {
            Directory.CreateDirectory(dirpath);
        }

        //  WAVデータを作る
        var clip_channels = (short)clip.channels;
        var clip_frequency = clip.frequency;
        var samples_length = clip.samples;
        var samples = new float[samples_length * clip_channels];
        clip.GetData(samples, 0);
        WriteWav(filePath, clip_channels, clip_frequency, samples);
    }
    private static void WriteWav(string filePath, short clip_channels, int clip_frequency, float[] samples) {
        using (FileStream file = new FileStream(filePath, System.IO.FileMode.Create))
        using (BinaryWriter writer = new BinaryWriter(file)) {
            //  RIFFヘッダ
            writer.Write("RIFF".ToCharArray());
            writer.Write(0);               //  トータルファイルサイズ（後で更新する）
            writer.Write("WAVE".ToCharArray());

            //  fmt チャンク
            writer.Write("fmt ".ToCharArray());
            writer.Write(16);             //  fmt チャンクサイズ 
            writer.Write((short)1);       //  フォーマットID
            writer.Write(clip_channels);   //  チャンネル数
            writer.Write(clip_frequency); //  サンプリングレート
            // Example: a 44100 Hz stereo clip gives 44100*2*1*2 = 176400 bytes per second, with a
            // block size of 2*2 = 4.
            writer.Write(clip_frequency * clip_channels * 1 * 2);    //  データ速度(1秒間にファイルが流れるバイト数、サンプリングレート×チャンネル数×量子化bit数/8）
            writer.Write((short)(clip_channels * 2));              //  ブロックサイズ
            writer.Write((short)16);      //  量子化ビット数

            //  dataチャンク
            writer.Write("data".ToCharArray());
            writer.Write(0);              //  波形データのバイト数（後で更新する）
                                          //  波形データ
            var result = new short[samples.Length];                //  -32768～32768に変換後
            var result_bytes = new byte[samples.Length * 2];        //  バイト列化
            for (var i = 0; i < samples.Length; ++i) {
                // The cast truncates toward zero, and the short is then split into little-endian
                // bytes: 0.5 becomes 16383 (0x3FFF), written as 0xFF then 0x3F.
                result[i] = (short)(samples[i] * 32767);
                result_bytes[i * 2] = (byte)(result[i] & 0xFF);
                result_bytes[i * 2 + 1] = (byte)(result[i] >> 8);
            }
            writer.Write(result_bytes);

            //  チャンクサイズ修正
            writer.Seek(4, SeekOrigin.Begin);
            writer.Write((int)(file.Length - 8));  //  トータルファイルサイズ - 8バイト
            // Offset 40 is the data-size field, right after the 4-byte "data" tag, so the sample
            // bytes start at 44.
            writer.Seek(40, SeekOrigin.Begin);
            writer.Write((int)(file.Length - 44)); //  トータルファイルサイズ - 44バイト
        }
    }
}
