// Stand-in for Keiwando's NativeFileSO: a file that a save dialog is asked about.
using System.IO;

namespace Keiwando.NFSO
{
    public class FileToSave
    {
        public FileToSave(string srcPath, string name, SupportedFileType fileType)
        {
            Name = name ?? Path.GetFileName(srcPath);
        }

        public string Name { get; }
    }
}
