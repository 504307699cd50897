/*
 * Lists files uploaded over Wi-Fi and lets the user import or delete each one. ShowFiles remembers
 * the target ItemType, rebuilds one WifiFileItem per file from DictDataManager, and shows the
 * address and port of the local web server that receives uploads. Importing reads the file and
 * hands its bytes to NFSOFileXProcess. Archives go under the remembered type, and other files
 * under the type worked out from their path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;

namespace Content.Scritps
{
    public class ImportFromWifiCtrl : MonoBehaviour
    {
        public WifiFileItem wifiFileItem;
        public GridLayoutGroup gridLayoutGroup;
        public TMPro.TMP_Text wifiAddress;
        private ItemType itemType;

        void Start()
        {
            wifiFileItem.gameObject.SetActive(false);
        }

        public void ShowFiles(ItemType _itemType)
        {
            itemType = _itemType;
            // The rebuild destroys the old rows first, so repeated calls never stack duplicates.
            DoLoadFiles();
            // When listen_ip is null, the label shows only the prefix, the colon and the port.
            wifiAddress.text = TextManager.GetText("Upload File From IP:") +
                               VRMInstanceCtrl.Instance.GetWeb().listen_ip?.ToString()+":"+
                               VRMInstanceCtrl.Instance.GetWeb().port;
        }

        private List<GameObject> _cacheItems = new List<GameObject>();

        private void DoLoadFiles()
        {
            DoDestroyFiles();
            var files = DictDataManager.Instance.GetWifiUploadFiles();
            for (int i = 0; i < files.Length; i++)
            {
                // Each clone is a fresh object, so the += subscriptions below attach its handlers
                // once.
                var item = Instantiate(wifiFileItem);
                item.gameObject.SetActive(true);
                item.Init(files[i]);
                var trans = item.transform;
                trans.SetParent(gridLayoutGroup.transform);
                Util.ResetTrans(trans);
                item.onAddAction += OnImportAddFile;
                item.onDeleteAction += OnDeleteFile;
                _cacheItems.Add(item.gameObject);
            }
        }

        void OnDeleteFile(WifiFileItem obj)
        {
            // The row disappears because the file is deleted from disk and then the whole list is
            // reloaded.
            File.Delete(obj.filePath);
            DoLoadFiles();
        }

        void OnImportAddFile(WifiFileItem obj)
        {
            //不存在这个资源才能够添加进来
            var resName = Path.GetFileNameWithoutExtension(obj.filePath);
            // A file whose name without extension matches an existing resource is refused with an
            // error log, so hero.vrm is refused when a resource named hero already exists.
            if (DictDataManager.Instance.HasResItemByName(resName))
            {
                Debug.LogError($"资源已存在:{resName}");
                return;
            }

            // The whole file is read into memory before it is passed on.
            var openedFile = new Keiwando.NFSO.OpenedFile(obj.filePath, File.ReadAllBytes(obj.filePath));
            var exp = Path.GetExtension(obj.filePath);

            //压缩包不能这样添加
            if (exp.ToLower().EndsWith(".zip") || exp.ToLower().EndsWith(".rar"))
            {
                // Archives, matched case-insensitively on .zip or .rar, are pushed under the type
                // the page was opened with.
                NFSOFileXProcess.PushOpenedFile(openedFile, itemType);
                return;
            }

            var fileItemType = DictDataManager.Instance.GetItemTypeByFilePath(obj.filePath);
            // ItemType.Count means no type fits the path, and such a file is skipped without a
            // message.
            if (fileItemType == ItemType.Count)
            {
                return;
            }

            NFSOFileXProcess.PushOpenedFile(openedFile, fileItemType);
        }

        private void DoDestroyFiles()
        {
            foreach (var obj in _cacheItems)
            {
                Destroy(obj);
            }

            _cacheItems.Clear();
        }
    }
}
