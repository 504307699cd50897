/*
 * One row of the project list: Init stores the path and shows its file name, and the add and
 * delete buttons pass this row to whatever handlers the owner attached to onAddAction and
 * onDeleteAction.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class AppProjectItem : MonoBehaviour
{
    public TMP_Text fileName;
    public GameObject addBtn;
    public GameObject deleteBtn;
    public string filePath;
    public Action<AppProjectItem> onAddAction;
    public Action<AppProjectItem> onDeleteAction;

    void Start()
    {
        UGUIEventListener.Get(addBtn).onClick = (o) =>
        {
            onAddAction?.Invoke(this);
        };

        UGUIEventListener.Get(deleteBtn).onClick = (o) =>
        {
            onDeleteAction?.Invoke(this);
        };
    }

    public void Init(string file)
    {
        this.filePath = file;

        fileName.text = Path.GetFileName(file) ;

    }
}
