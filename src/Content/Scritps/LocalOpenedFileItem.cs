/*
 * One row in the local import list. It shows the last part of a path and passes itself to
 * onAddAction or onDeleteAction when the matching button is clicked.
 */
using System;
using TMPro;
using UnityEngine;
using MILAREL.UI;

namespace Content.Scritps
{
    public class LocalOpenedFileItem : MonoBehaviour
    {
        public TMP_Text fileName;
        public GameObject addBtn;
        public GameObject deleteBtn;
        public string zipDirPath;
        public Action<LocalOpenedFileItem> onAddAction;
        public Action<LocalOpenedFileItem> onDeleteAction;
        void Start()
        {
            // The actions are read at click time, so they may be set after Start.
            UGUIEventListener.Get(addBtn).onClick = (o) => { onAddAction?.Invoke(this); };
            UGUIEventListener.Get(deleteBtn).onClick = (o) => { onDeleteAction?.Invoke(this); };
        }

        public void Init(string _zipDirPath)
        {
            zipDirPath = _zipDirPath;
            // GetFileName keeps the extension, and for a folder path it gives the folder's own
            // name.
            fileName.text = System.IO.Path.GetFileName(_zipDirPath);
        }
    }
}
