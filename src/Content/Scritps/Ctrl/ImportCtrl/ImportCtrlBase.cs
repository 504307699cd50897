/*
 * Imports user files into per-type resource catalogues and hands them to the scene. Each subclass
 * of ImportCtrlBase fixes an item type and config name, and opens the native file picker, pushing
 * the chosen file to NFSOFileXProcess. Its PlayOpenedFile then either saves and plays a plain file
 * directly or extracts a .zip or .rar on a new thread. ImportCtrlBase keeps a catalogue merged
 * from a bundled inner config and a local config file. LoadDict must run before any lookup, local
 * changes reach disk only through SaveLocal, and GetCtrl builds a fresh controller for an item
 * type.
 */
using System;
using System.Collections.Generic;
using Keiwando.NFSO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Content.Scritps.Commond;
using System.Threading;
using System.Linq;
using System.IO;

namespace Content.Scritps.Ctrl.ImportCtrl
{
    /// <summary>
    /// Emotion motions: the picker offers VMD files and archives. A plain file is saved as a res
    /// item and played on the scene avatar.
    /// </summary>
    public class AvatarEmotionImportCtrl : ImportCtrlBase
    {
        public override void PlayOpenedFile(OpenedFile file)
        {
            // ToLower makes the test case-insensitive, so ".ZIP" also goes to extraction.
            if (file.Extension.ToLower() == ".zip" || file.Extension.ToLower() == ".rar")
            {
                // The target directory is picked on the calling thread before the worker starts;
                // the worker only extracts into it.
                string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                UIPageCtrl.Instance.ShowLoading("unzipping...");
                // Extraction runs off the calling thread. Its result comes back through
                // ProcessRequest, which pushes it to NFSOFileXProcess.
                var thread = new Thread(o =>
                {
                    ProcessRequest(file, dir);
                });
                thread.Start();
            }
            else
            {
                ResItem resItem = ResItemDataManager.Instance.SaveResItem(file.Name, file.Data, this.itemType);
                HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ImportPlayResData(file.Data, resItem, this.itemType);
            }
        }

        public override string configName
        {
            get
            {
                return "emotions";
            }
        }

        public override void OnImportOpenFiled()
        {
            var types = new[] { SupportedFileType.VMD, SupportedFileType.ZIP, SupportedFileType.RAR };
            // The picker callback does not import the file itself; it queues it with
            // NFSOFileXProcess under this item type.
            NativeFileSO.shared.OpenFile(types, (fileWasOpened, file) => {
                if (fileWasOpened)
                {
                    Debug.LogWarning("OpenFile file:" + file.Name);
                    NFSOFileXProcess.PushOpenedFile(file, itemType);
                }
                else
                    Debug.LogWarning("not open");
            });
        }

        public override string[] GetSupportFileExtends()
        {
            // Lists only the plain motion extension; the archives the picker accepts are not in
            // it.
            return supportExtends;
        }

        private string[] supportExtends = new string[]
        {
            ".vmd"
        };

        public override ItemType itemType => ItemType.Emotion;
    }

    /// <summary>
    /// Avatars: .vrm and .olvrm files, archives, and any other model file, which is registered by
    /// path.
    /// </summary>
    public class AvatarImportCtrl : ImportCtrlBase
    {
        public override async void PlayOpenedFile(OpenedFile file)
        {
            if (file.Extension.ToLower() == ".vrm")
            {
                ResItem resItem = ResItemDataManager.Instance.SaveResItem(file.Name, file.Data, this.itemType);
                HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ImportPlayResData(file.Data, resItem, this.itemType);
            }
            else if (file.Extension.ToLower() == ".olvrm")
            {
                // For .olvrm, a VRM name is first looked up from the file name and stored with the
                // item through SaveResVRoidItem.
                string vrmName = GlobalResManager.Instance.TryGetVRMNameFromVRoid(file.Name);
                ResItem resItem = ResItemDataManager.Instance.SaveResVRoidItem(file.Name, vrmName, file.Data, this.itemType);
                HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ImportPlayResData(file.Data, resItem, this.itemType);
            }
            else if (file.Extension.ToLower() == ".zip" || file.Extension.ToLower() == ".rar")
            {
                string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                UIPageCtrl.Instance.ShowLoading("unzipping...");
                var thread = new Thread(o =>
                {
                    ProcessRequest(file, dir);
                });
                thread.Start();
            }
            else
            {
                ResItem resItem;
                // The verbatim string holds two backslashes. When the full name contains them, the
                // file's whole folder is copied into the save target directory and the item is
                // registered at dir + '/' + name. Otherwise the file is registered where it
                // already is.
                if (file.FullName.Contains(@"\\"))
                {
                    string tempDir = Path.GetDirectoryName(file.FullName);
                    string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                    UIPageCtrl.Instance.ShowLoading("copy dir");
                    // The await lets PlayOpenedFile return to its caller during the copy. The
                    // loading UI is hidden, and the item registered, only after the copy finishes.
                    await Util.CopyDirectory(tempDir, dir);
                    UIPageCtrl.Instance.HideLoading();
                    resItem = ResItemDataManager.Instance.SaveResDesktopItem(dir + '/' + file.Name, this.itemType);
                }
                else
                {
                    resItem = ResItemDataManager.Instance.SaveResDesktopItem(file.FullName, this.itemType);
                }

                HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ImportPlayResData(file.Data, resItem, this.itemType);
            }     
        }

        public override string configName
        {
            get
            {
                return "avators";
            }
        }

        public override void OnImportOpenFiled()
        {
            // SupportedFileType.ALL lets any file be picked, so PlayOpenedFile's last branch takes
            // whatever is not .vrm, .olvrm or an archive.
            var types = new[] { SupportedFileType.ALL, SupportedFileType.ZIP, SupportedFileType.RAR, SupportedFileType.VRM, SupportedFileType.PMX, SupportedFileType.FBX };
            NativeFileSO.shared.OpenFile(types, (fileWasOpened, file) => {
                if (fileWasOpened)
                {
                    XDebug.LogWarning("OpenFile file:" + file.Name);
                    NFSOFileXProcess.PushOpenedFile(file, itemType);
                }
                else
                    XDebug.LogWarning("not open");
            });
        }

        public override string[] GetSupportFileExtends()
        {
            return supportExtends;
        }

        private string[] supportExtends = new string[]
        {
            ".vrm", ".pmx", ".pmd", ".fbx", ".obj", ".glb"
        };

        public override ItemType itemType => ItemType.Avator;
    }

    /// <summary>
    /// Body animations, handled like emotions but stored under ItemType.Anim and the "anims"
    /// config.
    /// </summary>
    public class AvatarPoseImportCtrl : ImportCtrlBase
    {
        public override void PlayOpenedFile(OpenedFile file)
        {
            if (file.Extension.ToLower() == ".zip" || file.Extension.ToLower() == ".rar")
            {
                string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                UIPageCtrl.Instance.ShowLoading("unzipping...");
                var thread = new Thread(o =>
                {
                    ProcessRequest(file, dir);
                });
                thread.Start();
            }
            else
            {
                ResItem resItem = ResItemDataManager.Instance.SaveResItem(file.Name, file.Data, this.itemType);
                HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ImportPlayResData(file.Data, resItem, this.itemType);
            }
        }

        public override string configName
        {
            get
            {
                return "anims";
            }
        }

        public override void OnImportOpenFiled()
        {
            var types = new[] { SupportedFileType.VMD, SupportedFileType.ZIP, SupportedFileType.RAR };
            NativeFileSO.shared.OpenFile(types, (fileWasOpened, file) => {
                if (fileWasOpened)
                {
                    Debug.LogWarning("OpenFile file:" + file.Name);
                    NFSOFileXProcess.PushOpenedFile(file, itemType);
                }
                else
                    Debug.LogWarning("not open");
            });
        }

        public override string[] GetSupportFileExtends()
        {
            return supportExtends;
        }

        private string[] supportExtends = new string[]
        {
            ".vmd"
        };

        public override ItemType itemType => ItemType.Anim;
    }

    /// <summary>
    /// Camera motions: a plain file is played on the environment camera rather than on the avatar.
    /// </summary>
    public class CameraPoseImportCtrl : ImportCtrlBase
    {
        public override void PlayOpenedFile(OpenedFile file)
        {
            if (file.Extension.ToLower() == ".zip" || file.Extension.ToLower() == ".rar")
            {
                string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                UIPageCtrl.Instance.ShowLoading("unzipping...");
                var thread = new Thread(o =>
                {
                    ProcessRequest(file, dir);
                });
                thread.Start();
            }
            else
            {
                ResItem resItem = ResItemDataManager.Instance.SaveResItem(file.Name, file.Data, this.itemType);
                EnvInstanceCtrl.Instance.GetCamera().ImportPlayResData(file.Data, resItem);
            }
        }

        public override string configName
        {
            get
            {
                return "cameras";
            }
        }

        public override void OnImportOpenFiled()
        {
            var types = new[] { SupportedFileType.VMD, SupportedFileType.ZIP, SupportedFileType.RAR };
            NativeFileSO.shared.OpenFile(types, (fileWasOpened, file) => {
                if (fileWasOpened)
                {
                    Debug.LogWarning("OpenFile file:" + file.Name);
                    NFSOFileXProcess.PushOpenedFile(file, itemType);
                }
                else
                    Debug.LogWarning("not open");
            });
        }

        public override string[] GetSupportFileExtends()
        {
            return supportExtends;
        }

        private string[] supportExtends = new string[]
        {
            ".vmd"
        };

        public override ItemType itemType => ItemType.CameraPose;
    }

    /// <summary>
    /// No import path: both entry points only log an error, and no extension is listed.
    /// </summary>
    public class EnvColorImportCtrl : ImportCtrlBase
    {
        public override void PlayOpenedFile(OpenedFile file)
        {
            Debug.LogError("not support");
        }

        public override string configName
        {
            get
            {
                return "envs";
            }
        }

        public override ItemType itemType => ItemType.EnvColor;

        public override void OnImportOpenFiled()
        {
            Debug.LogError("not support");
        }

        public override string[] GetSupportFileExtends()
        {
            return new string[]
           {
            };
        }
    }

    /// <summary>
    /// Subclasses supply the item type, config name, picker and per-file handling. The base holds
    /// the catalogue and the archive extraction that all of them share.
    /// </summary>
    public abstract class ImportCtrlBase
    {
        public abstract void PlayOpenedFile(OpenedFile file);

        public abstract string configName { get; }

        public abstract ItemType itemType { get; }

        public abstract void OnImportOpenFiled();

        public abstract string[] GetSupportFileExtends();

        /// <summary>
        /// Bundled entries, read from Resources in LoadDict and never written back.
        /// </summary>
        private MapSchema InnerMap { get; set; }

        /// <summary>
        /// User-added entries. It starts empty, is replaced from the local config file if that file
        /// exists, and is the only map SaveLocal writes.
        /// </summary>
        private MapSchema LocalMap = new MapSchema();

        /// <summary>
        /// Inner entries followed by local ones; every lookup by resUrl or name searches this list.
        /// </summary>
        private List<ResItem> totalResItems = new List<ResItem>();

        /// <summary>
        /// Registers an extracted directory as one res item and passes it to GlobalInteraction for
        /// import.
        /// </summary>
        public void PlayUnZipDir(string resDir)
        {
            var resItem = ResItemDataManager.Instance.SaveResDirItem(resDir, itemType);
            GlobalInteraction.OnImportOpendedProcess(resItem, itemType);
        }

        public void LoadDict()
        {
            // The Resources path is InnerConfig/ plus configName, for example InnerConfig/musics
            // for the music controller.
            JToken innerToken = JToken.Parse(Resources.Load <TextAsset>("InnerConfig" + "/" + configName).text);
            InnerMap = innerToken.ToObject<MapSchema>();
            if (!Directory.Exists(DictDataManager.PersisConfigDirPath))
            {
                Directory.CreateDirectory(DictDataManager.PersisConfigDirPath);
            }

            // With no local file, LocalMap keeps its empty initial value, so only inner entries
            // enter the catalogue.
            if (File.Exists(DictDataManager.PersisConfigDirPath + configName))
            {
                JToken localToken = JToken.Parse(File.ReadAllText(DictDataManager.PersisConfigDirPath + configName));
                LocalMap = localToken.ToObject<MapSchema>();
            }

            // Inner entries go first, so for a resUrl present in both maps FindIndex on this list
            // finds the inner one.
            totalResItems.AddRange(InnerMap.lists);
            totalResItems.AddRange(LocalMap.lists);

            // Also creates the folder where this type's resource files are stored.
            if (!Directory.Exists(GetResItemLocalPath()))
            {
                Directory.CreateDirectory(GetResItemLocalPath());
            }
        }

        /// <summary>
        /// Removes the first entry with this resUrl from the local map and, separately, from the
        /// merged list. A miss in either is logged, and the result is true in every case. An inner
        /// entry leaves only the merged list, as InnerMap is not touched.
        /// </summary>
        public bool RemoveLocalResItem(string resUrl)
        {
            int i = LocalMap.lists.FindIndex(obj => obj.resUrl == resUrl);
            if (i >= 0)
            {
                LocalMap.lists.RemoveAt(i);
            }
            else
            {
                Debug.LogError("remove resItem:"+resUrl);
            }
            int j = totalResItems.FindIndex(obj => obj.resUrl == resUrl);
            if (j >= 0)
            {
                totalResItems.RemoveAt(j);
            }
            else
            {
                Debug.LogError("remove resItem:"+resUrl);
            }
            return true;
        }

        /// <summary>
        /// Upserts by resUrl in both lists: an existing entry is replaced in place, keeping its
        /// position, otherwise the item is appended. The change stays in memory until SaveLocal.
        /// </summary>
        public void AddLocalResItem(ResItem resItem)
        {
            int i = LocalMap.lists.FindIndex(obj => obj.resUrl==resItem.resUrl);
            if (i >= 0)
            {
                LocalMap.lists[i] = resItem;
            }
            else
            {
                LocalMap.lists.Add(resItem);
            }
            int j = totalResItems.FindIndex(obj => obj.resUrl == resItem.resUrl);
            if (j >= 0)
            {
                totalResItems[j] = resItem;
            }
            else
            {
                totalResItems.Add(resItem);
            }

        }
        /// <summary>
        /// Returns null when no entry has the resUrl; with duplicates, the first one wins.
        /// </summary>
        public ResItem GetResItemByResUrl(string resUrl)
        {
            int j = totalResItems.FindIndex(obj => obj.resUrl == resUrl);
            if (j < 0)
            {
                return null ;
            }
            return totalResItems[j];
        }
        
        /// <summary>
        /// Resets the catalogue to bundled entries only and writes the emptied local map to disk at
        /// once.
        /// </summary>
        public void RemoveLocalRess()
        {
            LocalMap.lists.Clear();
            totalResItems.Clear();
            totalResItems.AddRange(InnerMap.lists);
            SaveLocal();
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter the catalogue.
        /// </summary>
        public List<ResItem> GetResItems()
        {
            return totalResItems;
        }

        /// <summary>
        /// Serializes all of LocalMap and overwrites the local config file.
        /// </summary>
        public void SaveLocal()
        {
            string json = JsonConvert.SerializeObject(LocalMap);
            File.WriteAllText(DictDataManager.PersisConfigDirPath + configName, json);
        }

        /// <summary>
        /// Storage folder for this type, formed by appending configName to the persistent resource
        /// path.
        /// </summary>
        public string GetResItemLocalPath()
        {
            return DictDataManager.PersisResDirPath + configName;
        }

        /// <summary>
        /// Runs on the extraction thread, because ProcessRequest calls it from its finally block.
        /// </summary>
        private void OnThreadProcessDone(List<string> unZipFiles, bool success, OpenedFile file, string targetDir)
        {
            XDebug.LogWarning("unzip done"+success);
            NFSOFileXProcess.PushUnZipFiles(unZipFiles, success, file, itemType, targetDir);
        }
        /// <summary>
        /// Worker-thread body: extracts the archive into targetDir by its extension and reports the
        /// list of extracted files.
        /// </summary>
        protected void ProcessRequest(OpenedFile file, string targetDir)
        {
            List<string> unZipFiles = new List<string>();
            var success = false;
            XDebug.LogWarning("unzip start");
            try
            {
                // .zip and .rar use separate helpers; each gets the bytes, the full name and the
                // target directory.
                if (file.Extension.ToLower().Equals(".zip"))
                {
                    unZipFiles = UnZipFileUtil.UnZip(file.Data, file.FullName, targetDir);
                }
                else if (file.Extension.ToLower().Equals(".rar"))
                {
                    unZipFiles = UnRarFileUtil.UnRar(file.Data, file.FullName, targetDir);
                }
                else
                {
                    // Any other extension is logged, adds no files, and still reaches success =
                    // true, since no exception was thrown.
                    XDebug.LogError("not support extent file:" + file.Extension);
                }
                success = true;
            }
            catch (Exception ex)
            {
                // On an exception, success stays false and unZipFiles keeps its empty initial list
                // unless a helper had already returned.
                Debug.LogError(ex.ToString());
            }
            finally
            {
                // The finally block makes the report happen on success and failure alike.
                OnThreadProcessDone(unZipFiles, success, file, targetDir);
            }
        }

        /// <summary>
        /// A new instance is created on each call, and its catalogue is empty until LoadDict.
        /// </summary>
        public static ImportCtrlBase GetCtrl(ItemType itemType)
        {
            ImportCtrlBase ctrlBase = null;
            switch (itemType)
            {
                case ItemType.Avator:
                    ctrlBase = new AvatarImportCtrl();
                    break;
                case ItemType.Emotion:
                    ctrlBase = new AvatarEmotionImportCtrl();
                    break;
                case ItemType.Anim:
                    ctrlBase = new AvatarPoseImportCtrl();
                    break;
                case ItemType.Music:
                    ctrlBase = new MusicImportCtrl();
                    break;
                case ItemType.Scene:
                    ctrlBase = new SceneImportCtrl();
                    break;
                case ItemType.CameraPose:
                    ctrlBase = new CameraPoseImportCtrl();
                    break;
                case ItemType.EnvColor:
                    ctrlBase = new EnvColorImportCtrl();
                    break;
                case ItemType.SkinPart:
                    ctrlBase = new SkinPartImportCtrl();
                    break;
                // An item type with no controller throws ArgumentOutOfRangeException.
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(itemType));
            }
            return ctrlBase;
        }

        /// <summary>
        /// Exact, case-sensitive match on name over the merged list. A null fileName throws
        /// NullReferenceException.
        /// </summary>
        public bool HasResItemByName(string fileName)
        {
            for (int i = 0; i < totalResItems.Count; i++)
            {
                if (fileName.Equals(totalResItems[i].name)) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Music: WAV files and archives. A plain file goes to the environment music player.
    /// </summary>
    public class MusicImportCtrl : ImportCtrlBase
    {
        public override void PlayOpenedFile(OpenedFile file)
        {
            if (file.Extension.ToLower() == ".zip" || file.Extension.ToLower() == ".rar")
            {
                string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                UIPageCtrl.Instance.ShowLoading("unzipping...");
                var thread = new Thread(o =>
                {
                    ProcessRequest(file, dir);
                });
                thread.Start();
            }
            else
            {
                ResItem resItem = ResItemDataManager.Instance.SaveResItem(file.Name, file.Data, this.itemType);
                EnvInstanceCtrl.Instance.GetMusic().ImportPlayResData(file.Data, resItem);
            }
        }

        public override string configName
        {
            get
            {
                return "musics";
            }
        }

        public override void OnImportOpenFiled()
        {
            var types = new[] { SupportedFileType.WAV, SupportedFileType.ZIP , SupportedFileType.RAR};
            NativeFileSO.shared.OpenFile(types, (fileWasOpened, file) => {
                if (fileWasOpened)
                {
                    Debug.LogWarning("OpenFile file:" + file.Name);
                    NFSOFileXProcess.PushOpenedFile(file, itemType);
                }
                else
                    Debug.LogWarning("not open");
            });
        }

        public override string[] GetSupportFileExtends()
        {
            return supportExtends;
        }

        private string[] supportExtends = new string[]
        {
            ".wav"
        };

        public override ItemType itemType => ItemType.Music;
    }

    /// <summary>
    /// For non-archive files, uses the same copy-or-register path logic as the last avatar branch,
    /// then hands the item to the environment scene.
    /// </summary>
    public class SceneImportCtrl : ImportCtrlBase
    {
        public override async void PlayOpenedFile(OpenedFile file)
        {
            if (file.Extension.ToLower() == ".zip" || file.Extension.ToLower() == ".rar")
            {
                string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                UIPageCtrl.Instance.ShowLoading("unzipping...");
                var thread = new Thread(o =>
                {
                    ProcessRequest(file, dir);
                });
                thread.Start();
            }
            else
            {
                ResItem resItem;
                if (file.FullName.Contains(@"\\"))
                {
                    string tempDir = Path.GetDirectoryName(file.FullName);
                    string dir = ResItemDataManager.Instance.GetSaveTargetDir(file.Name, itemType);
                    UIPageCtrl.Instance.ShowLoading("copy dir");
                    await Util.CopyDirectory(tempDir, dir);
                    UIPageCtrl.Instance.HideLoading();
                    resItem = ResItemDataManager.Instance.SaveResDesktopItem(dir + '/' + file.Name, this.itemType);
                }
                else
                {
                    resItem = ResItemDataManager.Instance.SaveResDesktopItem(file.FullName, this.itemType);
                }

                EnvInstanceCtrl.Instance.GetScene().ImportPlayResData(file.Data, resItem);
            }
        }

        public override string configName
        {
            get
            {
                return "scenes";
            }
        }

        public override void OnImportOpenFiled()
        {
            var types = new[] { SupportedFileType.ALL, SupportedFileType.ZIP, SupportedFileType.RAR, SupportedFileType.VRM, SupportedFileType.PMX, SupportedFileType.FBX };
            NativeFileSO.shared.OpenFile(types, (fileWasOpened, file) => {
                if (fileWasOpened)
                {
                    Debug.LogWarning("OpenFile file:" + file.Name);
                    NFSOFileXProcess.PushOpenedFile(file, itemType);
                }
                else
                    Debug.LogWarning("not open");
            });
        }

        public override string[] GetSupportFileExtends()
        {
            return supportExtends;
        }

        private string[] supportExtends = new string[]
        {
            ".vrm", ".pmx", ".pmd", ".fbx", ".obj", ".glb"
        };

        public override ItemType itemType => ItemType.Scene;
    }

    /// <summary>
    /// As with environment colours, both entry points only log an error, though .vrskin is listed
    /// as an extension.
    /// </summary>
    public class SkinPartImportCtrl : ImportCtrlBase
    {
        public override void PlayOpenedFile(OpenedFile file)
        {
            Debug.LogError("not support");
        }

        public override string configName
        {
            get
            {
                return "skinparts";
            }
        }

        public override ItemType itemType => ItemType.SkinPart;

        public override void OnImportOpenFiled()
        {
            Debug.LogError("not support");
        }

        public override string[] GetSupportFileExtends()
        {
            return new string[]
            {
                ".vrskin"
            };
        }
    }
}
