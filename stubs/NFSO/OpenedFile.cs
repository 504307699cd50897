// Stand-in for Keiwando's NativeFileSO: a file that the user opened, with its bytes.
using System.IO;

namespace Keiwando.NFSO
{
    public class OpenedFile
    {
        public OpenedFile(string path, byte[] data)
        {
            FullName = path;
            Data = data;
        }

        public string FullName { get; }

        public byte[] Data { get; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public string Extension
        {
            get { return Path.GetExtension(FullName); }
        }
    }
}
