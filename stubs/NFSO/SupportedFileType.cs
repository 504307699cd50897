// Stand-in for Keiwando's NativeFileSO: the file types that a dialog offers.
namespace Keiwando.NFSO
{
    public class SupportedFileType
    {
        public static readonly SupportedFileType ALL = new SupportedFileType("All files", "*");
        public static readonly SupportedFileType ZIP = new SupportedFileType("Zip archive", "zip");
        public static readonly SupportedFileType RAR = new SupportedFileType("RAR archive", "rar");
        public static readonly SupportedFileType VRM = new SupportedFileType("VRM model", "vrm");
        public static readonly SupportedFileType PMX = new SupportedFileType("PMX model", "pmx");
        public static readonly SupportedFileType FBX = new SupportedFileType("FBX model", "fbx");
        public static readonly SupportedFileType VMD = new SupportedFileType("VMD motion", "vmd");
        public static readonly SupportedFileType WAV = new SupportedFileType("WAV audio", "wav");
        public static readonly SupportedFileType PlainText = new SupportedFileType("Plain text", "txt");
        public static readonly SupportedFileType AI_TEXT_VIDEO_EXE = new SupportedFileType("MoeGoe program", "exe");
        public static readonly SupportedFileType AI_TEXT_VIDEO_MODEL = new SupportedFileType("VITS model", "pth");
        public static readonly SupportedFileType AI_TEXT_VIDEO_CONFIG = new SupportedFileType("VITS config", "json");

        public SupportedFileType(string name, string extension)
        {
            Name = name;
            Extension = extension;
        }

        public string Name { get; }

        public string Extension { get; }

        public override string ToString()
        {
            return Name + " (*." + Extension + ")";
        }
    }
}
