/*
 * Holds the translation table for UI text and keeps the chosen language in PlayerPrefs. The first
 * GetText call loads the table; setting CurLanguage, picking a custom file or reverting to the
 * built-in one reloads it and raises onLanguageChange so listeners refresh. The table keeps every
 * language per key, and GetText picks the column for the current language, falling back to the key
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Keiwando.NFSO;
using UnityEngine;
using UnityEngine.Events;

public class TextManager
{
    /// <summary>
    /// Maps key to TranslateText; stays null until the first reload.
    /// </summary>
    private static Hashtable textTable;
    private static bool init = false;

    public static UnityEvent onLanguageChange = new UnityEvent();

    //常用语言切换
    public static Language CurLanguage
    {
        get
        {
            // The stored int wins; with nothing stored the system language is used, and any
            // unexpected stored value falls back to CN.
            switch (PlayerPrefs.GetInt("Language", (int)GetSystemLanguage()))
            {
                case 0:
                    return Language.CN;
                case 1:
                    return Language.EN;
                case 2:
                    return Language.JP;
                case 3:
                    return Language.FR;
                case 4:
                    return Language.DE;
                case 5:
                    return Language.RU;
                default:
                    return Language.CN;
            }
        }
        set
        {
            // Reads with -1 as default, so with nothing stored yet the comparison fails and the
            // table is loaded even if value matches the system language.
            var tempLanguage = PlayerPrefs.GetInt("Language", -1);
            if ((int)value == tempLanguage && textTable != null)
            {
                //如果代码赋值之前与现在相同则不处理
                return;
            }
            MaybeWriteTextToAsset();
            // Reloading before storing the value works because the table holds all languages;
            // listeners run only after both steps.
            ReLoadTextTable();
            PlayerPrefs.SetInt("Language", (int)value);

            onLanguageChange.Invoke();
        }
    }

    private static Language GetSystemLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Chinese:
                return Language.CN;
            case SystemLanguage.ChineseSimplified:
                return Language.CN;
            case SystemLanguage.ChineseTraditional:
                return Language.CN;
            case SystemLanguage.Japanese:
                return Language.JP;
            case SystemLanguage.English:
                return Language.EN;
            case SystemLanguage.French:
                return Language.FR;
            case SystemLanguage.German:
                return Language.DE;
            case SystemLanguage.Russian:
                return Language.RU;
            default:
                return Language.EN;
        }
    }

    private static void MaybeWriteTextToAsset()
    {
        // Paths are relative to the working directory; the built-in CSV is copied out only when
        // the file is not already there, so an edited copy is kept.
        if (!Directory.Exists("Plugins"))
        {
            Directory.CreateDirectory("Plugins");
        }
        if (!Directory.Exists("Plugins/I18N/"))
        {
            Directory.CreateDirectory("Plugins/I18N/");
        }
        if (!File.Exists("Plugins/I18N/ExportUI.txt"))
        {
            TextAsset txt = Resources.Load<TextAsset>("Translate/ExportUI");
            File.WriteAllBytes("Plugins/I18N/ExportUI.txt", txt.bytes);
        }
    }

    public static void SetCustomLanguage(OpenedFile openedFile)
    {
        // Both settings persist in PlayerPrefs, so the custom file is used again after restart
        // until UseInAPPLanguage is called.
        UseOutAppFilePath = true;
        OutAppFilePath = openedFile.FullName;
        ReLoadTextTable();
        onLanguageChange.Invoke();
    }

    public static void UseInAPPLanguage()
    {
        UseOutAppFilePath = false;
        ReLoadTextTable();
        onLanguageChange.Invoke();
    }

    //和app内的显示的字符串翻译相关
    private static void ReLoadTextTable()
    {
        // Any failure of the external file, whether no path, a missing file or an exception, falls
        // back to the built-in table.
        bool useOutFile = false;
        if (UseOutAppFilePath)
        {
            try
            {
                useOutFile = LoadTextOutApp();
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
                //使用默认的
            }
        }

        if (!useOutFile)
        {
            LoadTextInApp();
        }
    }


    //加载内库的翻译文本
    private static void LoadTextInApp()
    {
        string path = "Translate";
        TextAsset textAsset = Resources.Load<TextAsset>("Translate/ExportUI");
        if (textAsset == null)
        {
            Debug.LogWarning("[TextManager]" + path + " directory not found.");
            return;
        }
        string text = textAsset.text;
        if (textTable == null)
        {
            textTable = new Hashtable();
        }
        // The table is cleared before refilling; duplicate keys keep their first row and only log
        // a warning.
        textTable.Clear();
        CSVReader.LoadCSVTable(text, out List<TranslateText> vals, 1);
        foreach (TranslateText val in vals)
        {
            if (textTable.ContainsKey(val.Key))
            {
                Debug.LogWarning("the key " + val.Key + " is duplicate. in ");
            }
            else
            {
                textTable.Add(val.Key, val);
            }
        }
    }

    private static string OutAppFilePath
    {
        get
        {
            return PlayerPrefs.GetString("outApp_Language_File", "");
        }
        set
        {
            PlayerPrefs.SetString("outApp_Language_File", value);
        }
    }
    //是否使用外部的翻译文件
    public static bool UseOutAppFilePath
    {
        get
        {
            int use = PlayerPrefs.GetInt("use_outApp_Language_File", -1);
            return use == 1;
        }
        private set
        {
            // -1 rather than 0 marks off, matching the getter's default.
            PlayerPrefs.SetInt("use_outApp_Language_File", value ? 1 : -1);
        }
    }

    private static bool LoadTextOutApp()
    {
        // Returns false without touching the table when no usable path is set, letting the caller
        // load the built-in text.
        string path = OutAppFilePath;
        if (string.IsNullOrEmpty(path))
            return false;

        if (!File.Exists(path))
            return false;

        if (textTable == null)
        {
            textTable = new Hashtable();
        }
        textTable.Clear();
        CSVReader.LoadCSVTable(File.ReadAllText(path), out List<TranslateText> vals, 1);
        foreach (TranslateText val in vals)
        {
            if (textTable.ContainsKey(val.Key))
            {
                Debug.LogWarning("the key " + val.Key + " is duplicate. in " + path);
            }
            else
            {
                textTable.Add(val.Key, val);
            }
        }

        return true;
    }

    public static string GetText(string key)
    {
        if (!init)
        {
            // Self-assignment runs the setter, which loads the table because textTable is still
            // null.
            CurLanguage = CurLanguage;
            init = true;
        }

        if (key != null && textTable != null && textTable.ContainsKey(key))
        {
            TranslateText val = (TranslateText)textTable[key];
            switch (CurLanguage)
            {
                case Language.CN:
                    return val.CN;
                case Language.EN:
                    return val.EN;
                case Language.JP:
                    return val.JP;
                case Language.FR:
                    return val.FR;
                case Language.DE:
                    return val.DE;
                case Language.RU:
                    return val.RU;

            }
        }
        // A missing key, an unloaded table or an unmatched language returns the key itself, so
        // untranslated text shows its key.
        return key;
    }
}
