/*
 * Singleton that builds ResItem records for resources and registers each with DictDataManager
 * under its item type. Each record takes its name from the path without extension, is marked not
 * inner, and gets a head image url made by appending _head.png to resUrl. The variants differ in
 * where the resource lives: bytes written into a per-name folder, an existing sandbox file or
 * folder, a desktop file, or a VRoid character id. Sandbox locations are stored relative to
 * Application.persistentDataPath.
 */
using UnityEngine;
using System.IO;
namespace Content.Scritps
{
    public class ResItemDataManager
    {
        private static ResItemDataManager _Instance;

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static ResItemDataManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ResItemDataManager();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// The folder is the type's resource path plus the file name without extension, created if
        /// absent. For example, with path P and file a.vrm this gives P/a, and SaveResItem then
        /// writes P/a/a.vrm.
        /// </summary>
        public string GetSaveTargetDir(string fileName, ItemType itemType)
        {
            string dirPath = DictDataManager.Instance.GetResItemPath(itemType);
            dirPath += "/" + System.IO.Path.GetFileNameWithoutExtension(fileName);
            if (!Directory.Exists(dirPath))
            {
                UnityEngine.Debug.LogWarning("create dir " + dirPath);
                Directory.CreateDirectory(dirPath);
            }
            return dirPath;
        }

        // 保存了原始的资源
        public ResItem SaveResItem(string fileName, byte[] datas, ItemType itemType)
        {
            ResItem resItem = new ResItem();
            resItem.name = System.IO.Path.GetFileNameWithoutExtension(fileName);
            resItem.isInner = false;
            string saveName = GetSaveTargetDir(fileName, itemType) + "/" + fileName;

            File.WriteAllBytes(saveName, datas);
            // The url is computed from the written path, relative to persistentDataPath, so only
            // the sandbox-relative form is kept.
            resItem.resUrl = System.IO.Path.GetRelativePath(Application.persistentDataPath, saveName);
            resItem.headResUrl = resItem.resUrl + "_head.png";
            resItem.resItemSaveType = ResItemSaveType.SANDBOX_FILE;
            DictDataManager.Instance.AddLocalResItem(resItem, itemType);
            return resItem;
        }

        // 保存了原始的资源
        public ResItem SaveResItem(string savePath, ItemType itemType)
        {
            ResItem resItem = new ResItem();
            resItem.name = System.IO.Path.GetFileNameWithoutExtension(savePath);
            resItem.isInner = false;

            // Unlike the byte overload, this writes nothing; savePath is only recorded.
            resItem.resUrl = Path.GetRelativePath(Application.persistentDataPath, savePath);
            resItem.headResUrl = resItem.resUrl + "_head.png";
            resItem.resItemSaveType = ResItemSaveType.SANDBOX_FILE;

            DictDataManager.Instance.AddLocalResItem(resItem, itemType);
            return resItem;
        }

        public ResItem SaveResDirItem(string dirPath, ItemType itemType)
        {
            ResItem resItem = new ResItem();
            resItem.name = System.IO.Path.GetFileNameWithoutExtension(dirPath);
            resItem.isInner = false;

            // Same as the file case, but the save type marks the url as a folder.
            resItem.resUrl = Path.GetRelativePath(Application.persistentDataPath, dirPath);
            resItem.headResUrl = resItem.resUrl + "_head.png";
            resItem.resItemSaveType = ResItemSaveType.SANDBOX_DIR;

            DictDataManager.Instance.AddLocalResItem(resItem, itemType);
            return resItem;
        }

        public ResItem SaveResDesktopItem(string filePath, ItemType itemType)
        {
            ResItem resItem = new ResItem();
            resItem.name = System.IO.Path.GetFileNameWithoutExtension(filePath);
            resItem.isInner = false;
            // Desktop files keep the path exactly as given, not made relative.
            resItem.resUrl = filePath;
            resItem.headResUrl = resItem.resUrl + "_head.png";
            resItem.resItemSaveType = ResItemSaveType.DESKTOP_FILE;
            DictDataManager.Instance.AddLocalResItem(resItem, itemType);
            return resItem;
        }
        
        public ResItem SaveResVRoidItem(string characterId, string vrmName, byte[] datas, ItemType itemType)
        {
            ResItem resItem = new ResItem();
            resItem.name = System.IO.Path.GetFileNameWithoutExtension(characterId);
            resItem.isInner = false;
            // resUrl starts as the character id itself, not a file path.
            resItem.resUrl = characterId; // 不存文件
            resItem.headResUrl = resItem.resUrl + "_head.png";
            resItem.resItemSaveType = ResItemSaveType.VRoid_FILE;
            resItem.modelName = vrmName;
            // Registration happens before the optional save below; any resUrl change there is made
            // after AddLocalResItem has been called.
            DictDataManager.Instance.AddLocalResItem(resItem, itemType);

            // 不要保存一份自己的，浪费磁盘。

            if (DebugSetting.SaveVRMData)
            {
                // Bytes are written only when SaveVRMData is set, into a folder named after the
                // character id, and resUrl then switches to the sandbox-relative path while
                // headResUrl keeps the id-based value.
                string saveName = GetSaveTargetDir(characterId, itemType) + "/" + characterId;
                File.WriteAllBytes(saveName, datas);
                resItem.resUrl = Path.GetRelativePath(Application.persistentDataPath, saveName);
            }
  

            return resItem;
        }
    }
}
