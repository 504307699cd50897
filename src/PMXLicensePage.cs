/*
 * Finds a license text next to a model or inside a directory, decodes it with an encoding detected
 * from its bytes, and shows it. Each shown file is recorded through CacheUtil under its
 * forward-slash path. GetTxtFile searches a directory and all its subdirectories for .md or .txt
 * files, picks the smallest, and climbs to the parent while its count allows. Both show methods
 * return true only when new text was put on the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Content.Scritps;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PMXLicensePage : MonoBehaviour
{
    public TMP_Text text;
    public GameObject clostBen;

    public GameObject back;
    // Start is called before the first frame update
    void Start()
    {
        MILAREL.UI.UGUIEventListener.Get(clostBen).onClick += OnClose;
        MILAREL.UI.UGUIEventListener.Get(back).onClick += OnClose;
    }

    private void OnClose(GameObject obj)
    {
        UIPageCtrl.Instance.HidePage(nameof(PMXLicensePage));
    }

    
    /// <summary>
    /// Searches the model's folder and then its parent, so for A/B/m.pmx it scans A/B and then A.
    /// When force is true the text is shown even if the file was already recorded.
    /// </summary>
    public bool ShowLicense(string pmxFileFullPath, bool force)
    {
        var iterCount = 2;
        var dir = Path.GetDirectoryName(pmxFileFullPath);// dir
        var file = GetTxtFile(dir, ref iterCount);
        
        if (string.IsNullOrEmpty(file))
        {
            return false;
        }
        // Backslashes become forward slashes so each file gets a single cache key whatever
        // separators its path used.
        var normalizedFile = file.Replace("\\", "/");
        if (CacheUtil.HasLicense(normalizedFile) && force == false)
        {
            return false;
        }

        var bytes = File.ReadAllBytes(file);
        var fileBuff = new List<byte[]>();
        fileBuff.Add(bytes);
        var encoding = UnZipFileUtil.UnZipUniversalDetector(fileBuff);
        text.text = encoding.GetString(bytes);
        CacheUtil.SetLicense(normalizedFile);
        return true;
    }

    /// <summary>
    /// Searches only the given directory tree, and a file that is already recorded is never shown
    /// again.
    /// </summary>
    public bool ShowDirLicense(string dir)
    {
        var iterCount = 1;
        var file = GetTxtFile(dir, ref iterCount);
        if (string.IsNullOrEmpty(file))
        {
            return false;
        }
        var normalizedFile = file.Replace("\\", "/");
        if (CacheUtil.HasLicense(normalizedFile))
        {
            return false;
        }

        var bytes = File.ReadAllBytes(file);
        var fileBuff = new List<byte[]>();
        fileBuff.Add(bytes);
        var encoding = UnZipFileUtil.UnZipUniversalDetector(fileBuff);
        text.text = encoding.GetString(bytes);
        CacheUtil.SetLicense(normalizedFile);
        return true;
    }

    /// <summary>
    /// Returns an empty string once the count reaches zero; the count is passed by ref and lowered
    /// before each climb.
    /// </summary>
    string GetTxtFile(string dir,ref int iterCount)
    {
        if(iterCount <= 0)
        {
            return "";
        }
        var files = Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories)
            .Where(n => extends.Contains(Path.GetExtension(n), StringComparer.OrdinalIgnoreCase)).ToArray();

        // The smallest candidate by byte length wins: given a 2 KB readme.txt and a 40 KB
        // notes.md, the readme is chosen.
        var svr = files.OrderBy(file => new FileInfo(file).Length).FirstOrDefault();

        if(!string.IsNullOrEmpty(svr))
        {
            return svr;
        }
        iterCount -= 1;
        string parentDir = Path.GetDirectoryName(dir);
        return GetTxtFile(parentDir, ref iterCount);
    }

    static readonly string[] extends = { ".md", ".txt" };

}
