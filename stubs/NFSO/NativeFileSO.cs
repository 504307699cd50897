// Stand-in for Keiwando's NativeFileSO: the open and save dialogs, asked on the console.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Keiwando.NFSO
{
    public class NativeFileSO
    {
        public static readonly NativeFileSO shared = new NativeFileSO();

        // The dialog prints its title; the next console line is the path, or empty to cancel. A path whose extension is not
        // among the types is refused and the next line asked for, unless the types include all files.
        public void OpenFile(SupportedFileType[] supportedTypes, Action<bool, OpenedFile> onCompletion)
        {
            var types = supportedTypes == null ? "" : string.Join(", ", supportedTypes.Select(t => t.ToString()));
            ConsoleScreen.Ask("Open file [" + types + "]: type its path, or an empty line to cancel", answer =>
            {
                var path = Dialogs.FullPath(answer, null);
                if (path != null && supportedTypes != null && !supportedTypes.Any(t => t.Extension == "*"
                    || string.Equals("." + t.Extension, Path.GetExtension(path), StringComparison.OrdinalIgnoreCase)))
                {
                    Console.Out.WriteLine(path + " is not among the dialog's file types");
                    OpenFile(supportedTypes, onCompletion);
                    return;
                }
                if (path == null || !File.Exists(path))
                {
                    if (path != null)
                        Debug.LogWarning("no file " + path);
                    onCompletion(false, null);
                    return;
                }
                onCompletion(true, new OpenedFile(path, File.ReadAllBytes(path)));
            });
        }
    }

    public class NativeFileSOMobile
    {
        public static readonly NativeFileSOMobile shared = new NativeFileSOMobile();

        // Raised for files that another app hands over; a desktop never does.
        public event Action<OpenedFile[]> FilesWereOpened;
    }

    public class NativeFileSOMacWin
    {
        public static readonly NativeFileSOMacWin shared = new NativeFileSOMacWin();

        public void SelectSavePath(FileToSave file, string title, string directory, Action<bool, string> onCompletion)
        {
            ConsoleScreen.Ask(title + " [" + file.Name + "]: type the path to save to, or an empty line to cancel", answer =>
            {
                var path = Dialogs.FullPath(answer, directory);
                onCompletion(path != null, path);
            });
        }
    }

    internal static class Dialogs
    {
        internal static string FullPath(string answer, string directory)
        {
            answer = answer?.Trim().Trim('"');
            if (string.IsNullOrEmpty(answer))
                return null;
            return string.IsNullOrEmpty(directory) ? Path.GetFullPath(answer) : Path.GetFullPath(answer, Path.GetFullPath(directory));
        }
    }
}
