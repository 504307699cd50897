using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Content.Scritps;
using Content.Scritps.Ctrl.ImportCtrl;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The app's data on disk, as JSON under persistentDataPath: the system data, the system cache,
/// the stage projects, and the resource catalogues (one ImportCtrlBase per ItemType).
/// </summary>
public class DictDataManager
{
    /// <summary>
    /// The current project's name, cached ChatGPT commands, recent archive folders and the skin
    /// parts chosen per avatar.
    /// </summary>
    public class AppSystemData
    {
        public string curAppName = "";
        public Dictionary<string, string> cacheCmds = new Dictionary<string, string>();
        public List<string> lastedOpenedZipDirs = new List<string>();
        public Dictionary<string, AvatarSkinData> avatarSkinDatas = new Dictionary<string, AvatarSkinData>();
    }

    /// <summary>
    /// State saved every few seconds by Main. The eye values are slider scales where 0.5 leaves
    /// the limits in place.
    /// </summary>
    public class AppSystemCacheData
    {
        public float leftEyeMinValue = 0.5f;
        public float leftEyeMaxValue = 0.5f;
        public float rightEyeMinValue = 0.5f;
        public float rightEyeMaxValue = 0.5f;
    }

    /// <summary>
    /// One stage: its avatar slots, and the music, env colour, camera and scene it plays. A null
    /// item means the default.
    /// </summary>
    public class AppProjectData
    {
        public List<SceneAvatarData> avatarDatas = new List<SceneAvatarData>();
        public ResItem musicResItem;
        public ResItem envColorResItem;
        public ResItem cameraResItem;
        public ResItem sceneResItem;
    }

    /// <summary>
    /// For one avatar: its own renderers to hide, and the resUrls of the skin parts bound to it.
    /// </summary>
    public class AvatarSkinData
    {
        public List<string> removeSelfSmr = new List<string>();
        public List<string> addSkinParts = new List<string>();
    }

    private static DictDataManager _Instance;

    public static DictDataManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new DictDataManager();
            }
            return _Instance;
        }
    }

    public static string PersisUserDirPath
    {
        get { return Application.persistentDataPath + "/user"; }
    }

    public static string PersisConfigDirPath
    {
        get { return Application.persistentDataPath + "/config/"; }
    }

    public static string PersisResDirPath
    {
        get { return Application.persistentDataPath + "/res/"; }
    }

    // Files received over Wi-Fi wait here until they are imported or deleted.
    public static string PersisWifiUploadDirPath
    {
        get { return Application.persistentDataPath + "/wifiUpload"; }
    }

    private static string AppProjectDirPath
    {
        get { return PersisUserDirPath + "/apps"; }
    }

    private static string SystemDataPath
    {
        get { return PersisUserDirPath + "/systemData"; }
    }

    private static string SystemCacheDataPath
    {
        get { return PersisUserDirPath + "/systemCacheData"; }
    }

    // The stage that has not been saved under a name yet.
    private static string UnnamedAppPath
    {
        get { return PersisUserDirPath + "/appData"; }
    }

    private static readonly ItemType[] catalogueTypes =
    {
        ItemType.Avator, ItemType.Anim, ItemType.Emotion, ItemType.Music, ItemType.CameraPose,
        ItemType.Scene, ItemType.EnvColor, ItemType.SkinPart
    };

    private readonly Dictionary<ItemType, ImportCtrlBase> importCtrls = new Dictionary<ItemType, ImportCtrlBase>();
    private AppSystemData sys;
    private AppSystemCacheData sysCache;
    private AppProjectData curApp;

    /// <summary>
    /// Reads everything from disk again: system data, cache, every catalogue and the current
    /// project. A missing or broken file gives the defaults.
    /// </summary>
    public void Load()
    {
        Directory.CreateDirectory(PersisUserDirPath);
        Directory.CreateDirectory(AppProjectDirPath);
        Directory.CreateDirectory(PersisWifiUploadDirPath);

        sys = ReadJson<AppSystemData>(SystemDataPath) ?? new AppSystemData();
        sysCache = ReadJson<AppSystemCacheData>(SystemCacheDataPath) ?? new AppSystemCacheData();

        importCtrls.Clear();
        foreach (var itemType in catalogueTypes)
        {
            GetImportCtrl(itemType);
        }

        curApp = null;
        if (!string.IsNullOrEmpty(sys.curAppName))
        {
            curApp = ReadJson<AppProjectData>(AppProjectDirPath + "/" + sys.curAppName);
            if (curApp == null)
            {
                // The named project was deleted outside the app.
                sys.curAppName = "";
            }
        }
        if (curApp == null)
        {
            curApp = ReadJson<AppProjectData>(UnnamedAppPath) ?? NewDefaultApp();
        }
        ResolveApp(curApp);
    }

    #region system data

    public AppSystemData GetSys()
    {
        if (sys == null)
        {
            Load();
        }
        return sys;
    }

    public void SaveAppSystemData()
    {
        WriteJson(SystemDataPath, GetSys());
    }

    public AppSystemCacheData GetSysCache()
    {
        if (sysCache == null)
        {
            Load();
        }
        return sysCache;
    }

    public void SaveAppSystemCacheData(string path)
    {
        WriteJson(path, GetSysCache());
    }

    #endregion

    #region projects

    public AppProjectData GetCurApp()
    {
        if (curApp == null)
        {
            Load();
        }
        return curApp;
    }

    /// <summary>
    /// Saves the current stage to its project file, or to the unnamed stage file when it has no
    /// name yet.
    /// </summary>
    public void SaveAppProjectData()
    {
        WriteJson(CurAppPath(), GetCurApp());
    }

    /// <summary>
    /// Saves the current stage under a new name, which then becomes the current project.
    /// </summary>
    public void SaveAppProjectDataAs(string name)
    {
        WriteJson(AppProjectDirPath + "/" + name, GetCurApp());
        GetSys().curAppName = name;
        SaveAppSystemData();
    }

    public bool HasAppProject(string name)
    {
        return File.Exists(AppProjectDirPath + "/" + name);
    }

    /// <summary>
    /// True when the stage has no name yet, or differs from its saved file.
    /// </summary>
    public bool CurStageNotSaved()
    {
        if (string.IsNullOrEmpty(GetSys().curAppName))
        {
            return true;
        }
        string path = CurAppPath();
        return !File.Exists(path) || File.ReadAllText(path) != Serialize(GetCurApp());
    }

    /// <summary>
    /// Starts an unnamed stage with the built-in avatar.
    /// </summary>
    public void NewAppData()
    {
        curApp = NewDefaultApp();
        GetSys().curAppName = "";
        SaveAppSystemData();
        SaveAppProjectData();
    }

    /// <summary>
    /// Opens a saved project; its file name becomes the current project name.
    /// </summary>
    public void OpenAppData(string path)
    {
        var app = ReadJson<AppProjectData>(path);
        if (app == null)
        {
            Debug.LogError("open app failed:" + path);
            return;
        }
        ResolveApp(app);
        curApp = app;
        GetSys().curAppName = Path.GetFileName(path);
        SaveAppSystemData();
    }

    /// <summary>
    /// The saved project files, sorted by name.
    /// </summary>
    public string[] GetAppProjects()
    {
        Directory.CreateDirectory(AppProjectDirPath);
        var files = Directory.GetFiles(AppProjectDirPath);
        Array.Sort(files, StringComparer.Ordinal);
        return files;
    }

    /// <summary>
    /// Adds an avatar slot. Fails for data without an avatar, or when the stage has no free
    /// avatar node left.
    /// </summary>
    public bool AddAvatar(SceneAvatarData data)
    {
        if (data == null || data.avatar == null)
        {
            return false;
        }
        var nodes = VRMInstanceCtrl.Instance.SceneRootAvatarNodes;
        if (nodes != null && GetCurApp().avatarDatas.Count >= nodes.Length)
        {
            return false;
        }
        GetCurApp().avatarDatas.Add(data);
        return true;
    }

    /// <summary>
    /// Removes an avatar slot. The first slot is the home avatar and stays.
    /// </summary>
    public bool RemoveAvatar(SceneAvatarData data)
    {
        int index = GetCurApp().avatarDatas.IndexOf(data);
        if (index <= 0)
        {
            return false;
        }
        GetCurApp().avatarDatas.RemoveAt(index);
        return true;
    }

    #endregion

    #region catalogues

    /// <summary>
    /// The catalogue of one type, loaded on first use.
    /// </summary>
    public ImportCtrlBase GetImportCtrl(ItemType itemType)
    {
        ImportCtrlBase ctrl;
        if (!importCtrls.TryGetValue(itemType, out ctrl))
        {
            ctrl = ImportCtrlBase.GetCtrl(itemType);
            ctrl.LoadDict();
            importCtrls[itemType] = ctrl;
        }
        return ctrl;
    }

    public List<ResItem> GetResItems(ItemType itemType)
    {
        return GetImportCtrl(itemType).GetResItems();
    }

    /// <summary>
    /// The folder where the type's imported files are stored.
    /// </summary>
    public string GetResItemPath(ItemType itemType)
    {
        return GetImportCtrl(itemType).GetResItemLocalPath();
    }

    public void AddLocalResItem(ResItem resItem, ItemType itemType)
    {
        var ctrl = GetImportCtrl(itemType);
        ctrl.AddLocalResItem(resItem);
        ctrl.SaveLocal();
    }

    public void RemoveLocalResItem(string resUrl, ItemType itemType)
    {
        var ctrl = GetImportCtrl(itemType);
        ctrl.RemoveLocalResItem(resUrl);
        ctrl.SaveLocal();
    }

    public void SaveLocal(ItemType itemType)
    {
        GetImportCtrl(itemType).SaveLocal();
    }

    /// <summary>
    /// The first item with this resUrl among the given types, in their order; null if none.
    /// </summary>
    public ResItem GetResItemByResUrl(ItemType[] itemTypes, string resUrl)
    {
        foreach (var itemType in itemTypes)
        {
            var item = GetImportCtrl(itemType).GetResItemByResUrl(resUrl);
            if (item != null)
            {
                return item;
            }
        }
        return null;
    }

    public bool HasResItemByName(string name)
    {
        return catalogueTypes.Any(t => GetImportCtrl(t).HasResItemByName(name));
    }

    /// <summary>
    /// The first type, in ItemType order, whose import accepts the file's extension; Count when
    /// none does. A .vmd goes by its VMD kind, a .vrm or .pmx is Avator.
    /// </summary>
    public ItemType GetItemTypeByFilePath(string filePath)
    {
        string extension = Path.GetExtension(filePath).ToLower();
        if (extension == ".vmd")
        {
            var vmdType = UnityVMDReader.VMDReader.GetVMDType(filePath);
            return vmdType == UnityVMDReader.VMD.VMDType.Camera ? ItemType.CameraPose : vmdType == UnityVMDReader.VMD.VMDType.Face ? ItemType.Emotion : ItemType.Anim;
        }
        foreach (var itemType in catalogueTypes)
        {
            if (GetImportCtrl(itemType).GetSupportFileExtends().Contains(extension))
            {
                return itemType;
            }
        }
        return ItemType.Count;
    }

    /// <summary>
    /// Every extension that some type can import.
    /// </summary>
    public string[] GetSupportFileExtends()
    {
        return catalogueTypes.SelectMany(t => GetImportCtrl(t).GetSupportFileExtends()).Distinct().ToArray();
    }

    /// <summary>
    /// The files under dir, subfolders included, whose extension is one of extends (any letter
    /// case), sorted by path. A missing dir gives an empty list.
    /// </summary>
    public List<string> GetResByExtends(string dir, string[] extends)
    {
        if (!Directory.Exists(dir))
        {
            return new List<string>();
        }
        var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
            .Where(f => extends.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
            .ToList();
        files.Sort(StringComparer.Ordinal);
        return files;
    }

    /// <summary>
    /// The built-in pose that avatars stand in: the first built-in item of the Anim catalogue.
    /// </summary>
    public ResItem DefaultPose
    {
        get { return GetResItems(ItemType.Anim).Find(item => item.isInner); }
    }

    /// <summary>
    /// A copy of the avatar's skin-part choice, so the caller may change it freely; empty when
    /// nothing was chosen, null without an avatar.
    /// </summary>
    public AvatarSkinData GetCloneAvatarSkinData(ResItem avatar)
    {
        if (avatar == null)
        {
            return null;
        }
        AvatarSkinData data;
        if (!GetSys().avatarSkinDatas.TryGetValue(avatar.resUrl, out data))
        {
            return new AvatarSkinData();
        }
        return new AvatarSkinData
        {
            removeSelfSmr = new List<string>(data.removeSelfSmr),
            addSkinParts = new List<string>(data.addSkinParts)
        };
    }

    /// <summary>
    /// Drops every imported resource: the user catalogues and the files under PersisResDirPath.
    /// Built-in items stay.
    /// </summary>
    public void ClearResData()
    {
        foreach (var itemType in catalogueTypes)
        {
            GetImportCtrl(itemType).RemoveLocalRess();
        }
        if (Directory.Exists(PersisResDirPath))
        {
            Directory.Delete(PersisResDirPath, true);
        }
        foreach (var itemType in catalogueTypes)
        {
            Directory.CreateDirectory(GetResItemPath(itemType));
        }
        GetSys().lastedOpenedZipDirs.Clear();
        SaveAppSystemData();
    }

    #endregion

    #region recent archives and uploads

    /// <summary>
    /// Unpacked archive folders, relative to persistentDataPath, newest first. Folders that no
    /// longer exist are left out.
    /// </summary>
    public string[] GetLastedOpenedZipDirs()
    {
        return GetSys().lastedOpenedZipDirs
            .Where(dir => Directory.Exists(Path.Combine(Application.persistentDataPath, dir)))
            .ToArray();
    }

    public void AddLastedOpenedZipDirs(string relativeDir)
    {
        var dirs = GetSys().lastedOpenedZipDirs;
        dirs.Remove(relativeDir);
        dirs.Insert(0, relativeDir);
        SaveAppSystemData();
    }

    public void RemoveLastedOpenedZipDirs(string relativeDir)
    {
        GetSys().lastedOpenedZipDirs.Remove(relativeDir);
        SaveAppSystemData();
    }

    /// <summary>
    /// The files uploaded over Wi-Fi and not yet deleted, sorted by path.
    /// </summary>
    public string[] GetWifiUploadFiles()
    {
        Directory.CreateDirectory(PersisWifiUploadDirPath);
        var files = Directory.GetFiles(PersisWifiUploadDirPath);
        Array.Sort(files, StringComparer.Ordinal);
        return files;
    }

    #endregion

    private AppProjectData NewDefaultApp()
    {
        var avatars = GetResItems(ItemType.Avator);
        var app = new AppProjectData();
        app.avatarDatas.Add(new SceneAvatarData
        {
            avatar = avatars.Find(item => item.isInner) ?? avatars.FirstOrDefault(),
            pose = DefaultPose,
            emotion = GetResItems(ItemType.Emotion).FirstOrDefault()
        });
        return app;
    }

    private string CurAppPath()
    {
        string name = GetSys().curAppName;
        return string.IsNullOrEmpty(name) ? UnnamedAppPath : AppProjectDirPath + "/" + name;
    }

    // Items read from a project file are swapped for the catalogue's own objects, so a change to
    // an item reaches the catalogue. A project without avatars gets the default slot.
    private void ResolveApp(AppProjectData app)
    {
        if (app.avatarDatas.Count == 0)
        {
            app.avatarDatas.AddRange(NewDefaultApp().avatarDatas);
        }
        foreach (var data in app.avatarDatas)
        {
            data.avatar = Resolve(data.avatar, ItemType.Avator);
            data.pose = Resolve(data.pose, ItemType.Anim);
            data.emotion = Resolve(data.emotion, ItemType.Emotion);
        }
        app.musicResItem = Resolve(app.musicResItem, ItemType.Music);
        app.envColorResItem = Resolve(app.envColorResItem, ItemType.EnvColor);
        app.cameraResItem = Resolve(app.cameraResItem, ItemType.CameraPose);
        app.sceneResItem = Resolve(app.sceneResItem, ItemType.Scene);
    }

    private ResItem Resolve(ResItem item, ItemType itemType)
    {
        if (item == null)
        {
            return null;
        }
        return GetImportCtrl(itemType).GetResItemByResUrl(item.resUrl) ?? item;
    }

    private static string Serialize(object data)
    {
        return JsonConvert.SerializeObject(data, Formatting.Indented);
    }

    private static void WriteJson(string path, object data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, Serialize(data));
    }

    private static T ReadJson<T>(string path) where T : class
    {
        if (!File.Exists(path))
        {
            return null;
        }
        try
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
        catch (JsonException e)
        {
            Debug.LogError("broken data file " + path + ": " + e.Message);
            return null;
        }
    }
}
