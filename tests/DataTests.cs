/*
 * Checks the zip and text-encoding helpers of UnZipFileUtil. One test unpacks an archive whose
 * entry names use a legacy code page. The other guesses a licence text's encoding from its raw
 * bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Content.Scritps;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DataTests : EngineTest
    {
        public DataTests()
        {
            // Code pages such as 932 and 936 are not available on .NET Core until this provider is
            // registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        [Fact]
        public void UnZipDecodesShiftJisNamesAndSkipsEntriesThatClimbOut()
        {
            var zipPath = Path.Combine(Application.persistentDataPath, "model.zip");
            using (var file = File.Create(zipPath))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create, false, Encoding.GetEncoding(932)))
            {
                Write(zip, "モデル/初音ミク.pmx", "pmx");
                Write(zip, "モデル/readme.txt", "read me");
                // This entry would resolve one folder above the target, so it must not be written.
                Write(zip, "../outside.txt", "evil");
            }
            var target = Path.Combine(dataDir, "res", "avators", "model");

            // Paths come back in entry order, joined to the target with forward slashes.
            var files = UnZipFileUtil.UnZip(File.ReadAllBytes(zipPath), zipPath, target);

            Assert.Equal(new[] { target + "/モデル/初音ミク.pmx", target + "/モデル/readme.txt" }, files);
            Assert.Equal("pmx", File.ReadAllText(Path.Combine(target, "モデル", "初音ミク.pmx")));
            Assert.False(File.Exists(Path.Combine(dataDir, "res", "avators", "outside.txt")));
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry, which a Create-mode ZipArchive needs before
            // the next CreateEntry.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }

        [Theory]
        [InlineData("このモデルを使用する際は、規約を守ってください。", 932)]
        [InlineData("这是一个模型的使用说明，请遵守规则。", 936)]
        [InlineData("Use of this model: credit the author.", 65001)]
        public void UnZipUniversalDetectorFindsTheLicenceEncoding(string text, int codePage)
        {
            // UTF-8 comes from Encoding.UTF8; the other pages depend on the provider registered in
            // the constructor.
            var bytes = codePage == 65001 ? Encoding.UTF8.GetBytes(text) : Encoding.GetEncoding(codePage).GetBytes(text);

            var encoding = UnZipFileUtil.UnZipUniversalDetector(new List<byte[]> { bytes });

            Assert.Equal(codePage, encoding.CodePage);
            Assert.Equal(text, encoding.GetString(bytes));
        }
    }
}
