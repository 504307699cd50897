/*
 * Lists the saved chat files as clickable items and passes selection, rename-save and new-chat
 * clicks to the callbacks set through SetSelectCallBack. The list is rebuilt from the chat records
 * folder on every enable and destroyed on every disable, so item objects exist only while the
 * panel is shown. OnSelectFile switches off the previous item's select marker before marking the
 * clicked one. ShowSelect lets the owner mark the current chat after a rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using MILAREL.UI;

namespace Content.Scritps
{
    public class ChatFileMonoCtrl : MonoBehaviour
    {
        public GridLayoutGroup content;
        public ChatFileItem ChatFileItemPrefab;
        private Action<string> OnSelectFileEvent;
        private Action<string, string> OnSaveFileEvent;
        private Action onNewChatEvent;
        private ChatFileItem curSelect;
        List<ChatFileItem> ChatFileItems = new List<ChatFileItem>();
        public GameObject newChat;

        private void Awake()
        {
            UGUIEventListener.Get(newChat).onClick = OnnewChat;
            // The template stays hidden, and each clone is switched on in FreshUI.
            ChatFileItemPrefab.gameObject.SetActive(false);
        }

        void OnnewChat(GameObject obj)
        {
            onNewChatEvent?.Invoke();
        }
        
        public void OnEnable()
        {
            FreshUI();
        }

        public void FreshUI()
        {
            // Clearing first keeps a repeated call from adding a second copy of every item.
            ClearUI();
            var files = ChatLocalDataCtrl.GetVChatFile();
            // Null means the records folder has never been created, so the list stays empty.
            if (files == null)
            {
                return;
            }

            foreach (var file in files)
            {
                var obj = Instantiate(ChatFileItemPrefab, content.transform, true);
                // Items are named by file name without folder or extension, so abc.json shows as
                // abc. This is the same bare name that ChatInsCtrl stores and ShowSelect matches.
                obj.Init(Path.GetFileNameWithoutExtension(file));
                obj.OnClick = OnSelectFile;
                obj.OnSaveClick = OnOnSaveClick;
                obj.gameObject.SetActive(true);
                // Instantiate is told to keep the world position, so the transform is reset to sit
                // properly under the grid.
                Util.ResetTrans(obj.transform);
                ChatFileItems.Add(obj);
            }
        }

        public void ShowSelect(string curChat)
        {
            // The first item whose chatName equals curChat is taken. With no match, the selection
            // is left as it was.
            var data = ChatFileItems.Find(obj => obj.chatName == curChat);
            if (data == null)
            {
                return;
            }

            curSelect = data;
            data.select.SetActive(true);
        }

        private void OnOnSaveClick(string source, string newChatName)
        {
            OnSaveFileEvent?.Invoke(source, newChatName);
        }

        private void OnSelectFile(ChatFileItem obj)
        {
            if (curSelect != null)
            {
                curSelect.select.SetActive(false);
            }

            curSelect = obj;
            obj.select.SetActive(true);
            OnSelectFileEvent?.Invoke(obj.chatName);
        }

        public void OnDisable()
        {
            ClearUI();
        }

        public void ClearUI()
        {
            foreach (var item in ChatFileItems)
            {
                Destroy(item.gameObject);
            }

            ChatFileItems.Clear();
        }

        /// <summary>
        /// Each stored callback is null-checked when it fires, so a callback that is never set
        /// makes that click do nothing.
        /// </summary>
        public void SetSelectCallBack(Action<string> onSelectChatFile, Action onClose, Action onNewChat, Action<string,string> onSaveChat)
        {
            OnSelectFileEvent = onSelectChatFile;
            onNewChatEvent = onNewChat;
            OnSaveFileEvent = onSaveChat;
        }
    }
}
