/*
 * Builds the name-to-launch map that AIAssistantCMD reads: each value is a .lnk path on Windows or
 * a desktop entry's command line elsewhere. SearchApp clears and refills the map, so it holds
 * nothing until SearchApp is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Content.ChatRobotCtrl
{
    /// <summary>
    /// The programs the assistant can open on this desktop, by name: the desktop entries of the
    /// application folders on Linux, the Start-menu shortcuts on Windows.
    /// </summary>
    public class SystemCMD
    {
        public static SystemCMD Ins { get; } = new SystemCMD();

        public readonly Dictionary<string, string> apps = new Dictionary<string, string>();

        public void SearchApp()
        {
            apps.Clear();
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var dirs = Application.platform == RuntimePlatform.WindowsPlayer
                ? new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) }
                : new[] { "/usr/share/applications", home + "/.local/share/applications" };
            // The shared folder is scanned before the user's, so a user entry with the same name
            // replaces the shared one.
            foreach (var dir in dirs)
            {
                if (!Directory.Exists(dir))
                {
                    continue;
                }
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    if (file.EndsWith(".lnk"))
                    {
                        apps[Path.GetFileNameWithoutExtension(file)] = file;
                    }
                    else if (file.EndsWith(".desktop"))
                    {
                        AddDesktopEntry(file);
                    }
                }
            }
            Debug.Log("SearchApp:" + apps.Count);
        }

        private void AddDesktopEntry(string file)
        {
            string name = null, exec = null;
            foreach (var line in File.ReadLines(file))
            {
                // Only the first plain Name= and Exec= lines count; localized keys such as
                // Name[de]= do not match the prefix.
                if (name == null && line.StartsWith("Name="))
                {
                    name = line.Substring(5);
                }
                else if (exec == null && line.StartsWith("Exec="))
                {
                    // Field codes are cut at the first " %", so "firefox %u" becomes "firefox".
                    exec = line.Substring(5).Split(new[] { " %" }, StringSplitOptions.None)[0];
                }
            }
            // Entries that lack either key are left out.
            if (name != null && exec != null)
            {
                apps[name] = exec;
            }
        }
    }
}
