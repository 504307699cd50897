using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Content.Scritps
{
    public class UnZipFileUtil
    {
        static UnZipFileUtil()
        {
            // Shift_JIS and GBK come from the code page provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Extracts every entry of a zip held in memory into targetDir and returns the paths
        /// written. Entry names that are not flagged UTF-8 are decoded with the encoding detected
        /// from all of them, so Shift_JIS and GBK names come out right.
        /// </summary>
        public static List<string> UnZip(byte[] datas, string zipFilePath, string targetDir)
        {
            Encoding nameEncoding = UnZipUniversalDetector(ReadRawEntryNames(datas));
            List<string> files = new List<string>();
            Directory.CreateDirectory(targetDir);
            var options = new ReaderOptions
            {
                LookForHeader = true,
                ArchiveEncoding = new ArchiveEncoding { Default = nameEncoding }
            };
            using (Stream stream = new MemoryStream(datas))
            using (var reader = ReaderFactory.Open(stream, options))
            {
                while (reader.MoveToNextEntry())
                {
                    // Entries whose path resolves outside targetDir, such as "../x", are logged
                    // and skipped.
                    if (!UnRarFileUtil.IsInsideDirectory(targetDir, reader.Entry.Key))
                    {
                        Debug.LogWarning("skip zip entry outside target dir:" + reader.Entry.Key);
                        continue;
                    }
                    files.Add(targetDir + "/" + reader.Entry.Key);
                    Debug.LogWarning("unzip file:" + reader.Entry.Key);
                    if (reader.Entry.IsDirectory)
                    {
                        Directory.CreateDirectory(Path.Combine(targetDir, reader.Entry.Key));
                        continue;
                    }
                    reader.WriteEntryToDirectory(targetDir, new ExtractionOptions
                    {
                        ExtractFullPath = true,
                        Overwrite = true,
                    });
                }
            }
            return files;
        }

        // The names as stored, for entries without the UTF-8 flag.
        private static List<byte[]> ReadRawEntryNames(byte[] datas)
        {
            List<byte[]> names = new List<byte[]>();
            var options = new ReaderOptions
            {
                LookForHeader = true,
                ArchiveEncoding = new ArchiveEncoding
                {
                    CustomDecoder = (bytes, index, count, type) =>
                    {
                        if (type == EncodingType.Default)
                        {
                            byte[] name = new byte[count];
                            Array.Copy(bytes, index, name, 0, count);
                            names.Add(name);
                        }
                        return Encoding.Latin1.GetString(bytes, index, count);
                    }
                }
            };
            using (Stream stream = new MemoryStream(datas))
            using (var reader = ReaderFactory.Open(stream, options))
            {
                while (reader.MoveToNextEntry())
                {
                }
            }
            return names;
        }

        /// <summary>
        /// Detects the text encoding of the buffers taken together: a byte order mark, then UTF-8
        /// (plain ASCII included), then Shift_JIS when its decoding holds more kana than half-width
        /// katakana, then GBK, then Shift_JIS; UTF-8 when nothing fits.
        /// </summary>
        public static Encoding UnZipUniversalDetector(List<byte[]> datas)
        {
            foreach (byte[] data in datas)
            {
                if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                    return Encoding.UTF8;
                if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
                    return Encoding.Unicode;
                if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
                    return Encoding.BigEndianUnicode;
            }

            if (DecodesStrictly(new UTF8Encoding(false, true), datas, out _))
            {
                return Encoding.UTF8;
            }

            Encoding shiftJis = Encoding.GetEncoding(932, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
            Encoding gbk = Encoding.GetEncoding(936, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);

            string sjisText;
            bool sjisValid = DecodesStrictly(shiftJis, datas, out sjisText);
            if (sjisValid)
            {
                int kana = 0;
                int halfWidthKana = 0;
                foreach (char c in sjisText)
                {
                    if (c >= '\u3040' && c <= '\u30FF') kana++;
                    else if (c >= '\uFF61' && c <= '\uFF9F') halfWidthKana++;
                }
                // GBK text read as Shift_JIS turns into half-width katakana, Japanese text into kana.
                if (kana > halfWidthKana)
                {
                    return Encoding.GetEncoding(932);
                }
            }

            if (DecodesStrictly(gbk, datas, out _))
            {
                return Encoding.GetEncoding(936);
            }

            if (sjisValid)
            {
                return Encoding.GetEncoding(932);
            }

            return Encoding.UTF8;
        }

        private static bool DecodesStrictly(Encoding encoding, List<byte[]> datas, out string text)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (byte[] data in datas)
                {
                    sb.Append(encoding.GetString(data));
                }
            }
            catch (DecoderFallbackException)
            {
                text = null;
                return false;
            }
            text = sb.ToString();
            return true;
        }
    }
}
