/*
 * Import panel for one ItemType. A toggle group switches between local-file and Wi-Fi content, and
 * buttons close the panel, open the local file picker or open VRoid Hub. Uploads reported by the
 * web server are forwarded to NFSOFileXProcess rather than handled here. While the page is
 * enabled, the GlobalInteraction.onWifiUploadFiles event refreshes the Wi-Fi list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using MILAREL.UI;

namespace Content.Scritps
{
    public class ImportPage : MonoBehaviour
    {
        public GameObject bigBack;
        public GameObject exitImportBtn;
        public GameObject importLocalDevice;
        public GameObject vroidHubImport;

        public ImportFromWifiCtrl importFromWifiCtrl;
        public ImportFromLocalCtrl importFromLocalCtrl;
        private ItemType itemType;

        public UIToggleGroupComponent toggleGroupComponent;
        public GameObject localContent;
        public GameObject wifiContent;

        private void Awake()
        {
            // DoLoad runs in Awake, so OnToggle is registered before OnEnable opens index 0.
            toggleGroupComponent.DoLoad(OnToggle);
        }

        void Start()
        {
            UGUIEventListener.Get(bigBack).onClick = OnBigBack;
            UGUIEventListener.Get(importLocalDevice).onClick = OnImportLocalDeviceClick;
            UGUIEventListener.Get(exitImportBtn).onClick = OnExitImportBtn;
            // This subscription is made once and never removed, so uploads are forwarded even
            // while the page is hidden.
            VRMInstanceCtrl.Instance.GetWeb().onWifiPostFileEventThread += OnWifiFileUploadThread;
            UGUIEventListener.Get(vroidHubImport).onClick = OnVRoidHubOpen;
        }

        private void OnToggle(int obj)
        {
            // Index 0 shows the local content; any other index shows Wi-Fi.
            if (obj == 0)
            {
                ShowLocal();
            }
            else
            {
                ShowWifi();
            }
        }

        void ShowWifi()
        {
            localContent.SetActive(false);
            wifiContent.SetActive(true);
        }

        void ShowLocal()
        {
            localContent.SetActive(true);
            wifiContent.SetActive(false);
        }

        void OnVRoidHubOpen(GameObject obj)
        {
            VRoidHubRoutes.ShowCharacterModels();
        }

        private void OnEnable()
        {
            GlobalInteraction.onWifiUploadFiles += OnWifiFileUploadMain;
            // The page always opens on the local tab.
            toggleGroupComponent.OpenWithToggleIndex(0);
        }

        private void OnDisable()
        {
            // Unsubscribing here stops a hidden page from refreshing its list.
            GlobalInteraction.onWifiUploadFiles -= OnWifiFileUploadMain;
        }

        void OnBigBack(GameObject obj)
        {
            UIPageCtrl.Instance.HideImportPage();
        }

        /// <summary>
        /// The upload dictionary is ignored; the whole list is reloaded from disk using the type
        /// last set by OpenItemType.
        /// </summary>
        private void OnWifiFileUploadMain(Dictionary<string, string> obj)
        {
            //刷新文件
            importFromWifiCtrl.ShowFiles(itemType);
        }

        private void OnWifiFileUploadThread(Dictionary<string, string> uploadFiles)
        {
            NFSOFileXProcess.PushWIFIUploadFileEvent(uploadFiles);
        }

        /// <summary>
        /// Sets the type that the import buttons act on. Until it is called, itemType keeps the
        /// enum's zero value.
        /// </summary>
        public void OpenItemType(ItemType _itemType)
        {
            itemType = _itemType;
            //在这里刷新文件
            importFromWifiCtrl.ShowFiles(itemType);
            importFromLocalCtrl.ShowFiles(itemType);
            // The VRoid Hub button is shown only for avatars.
            vroidHubImport.SetActive(itemType==ItemType.Avator);
        }


        void OnImportLocalDeviceClick(GameObject obj)
        {
            // The import controller is looked up by type on each click, so a local pick follows
            // the type most recently opened.
            DictDataManager.Instance.GetImportCtrl(itemType).OnImportOpenFiled();
        }

        void OnExitImportBtn(GameObject obj)
        {
            UIPageCtrl.Instance.HideImportPage();
        }
    }
}
