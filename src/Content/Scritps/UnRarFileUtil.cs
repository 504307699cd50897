/*
 * Extracts the entries of an in-memory archive into targetDir, skipping any entry whose path would
 * resolve outside it. It returns the target paths of the extracted entries.
 */
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Content.Scritps
{
    public class UnRarFileUtil
    {
        public static List<string> UnRar(byte[] datas, string zipFilePath, string targetDir)
        {
            List<string> files = new List<string>();
            using (Stream stream = new MemoryStream(datas))
            using (var reader = ReaderFactory.Open(stream, new ReaderOptions { LookForHeader=true}))
            {
                while (reader.MoveToNextEntry())
                {
                    if (!IsInsideDirectory(targetDir, reader.Entry.Key))
                    {
                        Debug.LogWarning("skip rar entry outside target dir:" + reader.Entry.Key);
                        continue;
                    }
                    // Listed paths join targetDir and the entry key with "/" in archive order, and
                    // existing files are overwritten.
                    files.Add(targetDir + "/" + reader.Entry.Key);
                    Debug.LogWarning("unrar file:" + reader.Entry.Key);
                    reader.WriteEntryToDirectory(targetDir, new ExtractionOptions
                    {
                        ExtractFullPath = true,
                        Overwrite = true,
                    });
                }
            }
            return files;
        }

        internal static bool IsInsideDirectory(string baseDir, string entryKey)
        {
            if (entryKey == null)
                return false;
            // An empty base resolves to the current directory. The trailing separator stops "out"
            // from matching a sibling such as "outside".
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            // For example, base "/data/out" and key "../x.txt" resolve to "/data/x.txt", which
            // fails the ordinal, case-sensitive prefix test. A rooted key replaces the base in
            // Path.Combine and is judged the same way.
            string full = Path.GetFullPath(Path.Combine(root, entryKey));
            return full.StartsWith(root, StringComparison.Ordinal);
        }
    }
}
