/*
 * One row of the archive file list: Init stores the path, shows the file name with its size
 * formatted by Util.GetFileSize, and shows the add button only when the file can be imported. The
 * button passes this row to onAddAction.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class ZipModelFileItem : MonoBehaviour
{
    public TMP_Text fileName;
    public GameObject addBtn;
    public string filePath;
    public Action<ZipModelFileItem> onAddAction;

    // Start is called before the first frame update
    void Start()
    {
        UGUIEventListener.Get(addBtn).onClick = (o) =>
        {
            onAddAction?.Invoke(this);
        };
    }

    public void Init(string file, bool canImport)
    {
        this.filePath = file;
        FileInfo fileInfo = new FileInfo(filePath);

        fileName.text = Path.GetFileName(file) + $"({Content.Scritps.Util.GetFileSize(fileInfo.Length)})";


        addBtn.SetActive(canImport);
    }
}
