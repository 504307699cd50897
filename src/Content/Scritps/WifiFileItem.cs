/*
 * One row in the Wi-Fi upload list. It keeps a file's full path, shows its file name, and passes
 * itself to onAddAction or onDeleteAction when the matching button is clicked.
 */
using System;
using TMPro;
using UnityEngine;
using MILAREL.UI;

namespace Content.Scritps
{
    public class WifiFileItem : MonoBehaviour
    {
        public TMP_Text fileName;
        public GameObject addBtn;
        public GameObject deleteBtn;
        public string filePath;
        public Action<WifiFileItem>onAddAction;
        public Action<WifiFileItem> onDeleteAction;
        void Start()
        {
            // The lambdas read the actions on each click, so subscribers added after Start still
            // receive clicks.
            UGUIEventListener.Get(addBtn).onClick = (o) => { onAddAction?.Invoke(this); };
            UGUIEventListener.Get(deleteBtn).onClick = (o) => { onDeleteAction?.Invoke(this); };
        }

        public void Init(string file)
        {
            // The full path is kept for import and deletion, while only the file name is
            // displayed.
            filePath = file;
            fileName.text = System.IO.Path.GetFileName(file);
        }
    }
}
