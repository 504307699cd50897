/*
 * Shows the files found in an unpacked archive folder and imports the one the user picks, or all
 * of them, as resource items. ShowZipFile must run first: it stores the item type that DoLoadFiles
 * and the import handlers read, sets the captions, then builds the grid. Each row gets an add
 * button only if its extension suits the chosen type. Picking a row checks VMD files against that
 * type, saves the resource and hands it on through GlobalInteraction, while select-all types each
 * file by its own path instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityVMDReader;
using MILAREL.UI;

public class SelectZipModelFileCtrl : MonoBehaviour
{
    public ZipModelFileItem zipModelFileItem;
    public GridLayoutGroup gridLayoutGroup;

    public GameObject selectAllBtn;
    public GameObject closeBtn;
    public GameObject closeBtn2;

    public TMP_Text desc;
    public TMP_Text importAll;

    /// <summary>
    /// Set by ShowZipFile; decides which files are importable and the type a single picked file is
    /// saved as.
    /// </summary>
    private ItemType itemType;


    void Start()
    {
        zipModelFileItem.gameObject.SetActive(false);

        UGUIEventListener.Get(selectAllBtn).onClick = OnSelectAllModel;
        UGUIEventListener.Get(closeBtn).onClick = OnCloseBtn;
        UGUIEventListener.Get(closeBtn2).onClick = OnCloseBtn;
    }

    private void OnCloseBtn(GameObject obj)
    {
        Content.Scritps.UIPageCtrl.Instance.HidePage("SelectZipModelPage");
    }

    void DoDestroyFiles()
    {
        foreach (var item in _cacheItems)
        {
            UnityEngine.Object.Destroy(item);
        }

        _cacheItems.Clear();
    }

    /// <summary>
    /// Clones made by DoLoadFiles, also read by OnSelectAllModel to collect every listed path.
    /// </summary>
    List<GameObject> _cacheItems = new List<GameObject>();
    void DoLoadFiles(string zipFileDirPath)
    {
        DoDestroyFiles();

        var NoSelectExtends = DictDataManager.Instance.GetSupportFileExtends();
        var itemExtends = DictDataManager.Instance.GetImportCtrl(itemType).GetSupportFileExtends();

        var files = DictDataManager.Instance.GetResByExtends(zipFileDirPath, itemExtends);

        var _extendFiles = DictDataManager.Instance.GetResByExtends(zipFileDirPath, NoSelectExtends);

        // OrderBy is stable and sorts false before true, so files matching the type come first in
        // their found order. Example: all files [a.vrm, b.vmd, c.mp3] with matching [b.vmd] become
        // [b.vmd, a.vrm, c.mp3].
        var NoSelectFiles = _extendFiles.OrderBy(s => { return !files.Contains(s); }).ToArray();

        for (int i = 0; i < NoSelectFiles.Length; i++)
        {
            var item = UnityEngine.Object.Instantiate(zipModelFileItem);
            item.gameObject.SetActive(true);
            // Only the first files.Count rows get an add button, which lines up with the matching
            // files as long as each of them is also in the supported-extension list.
            item.Init(NoSelectFiles.ElementAt(i), i<files.Count);

            var trans = item.transform;
            trans.SetParent(gridLayoutGroup.transform);
            Content.Scritps.Util.ResetTrans(trans);

            item.onAddAction += OnImportAddFile;

            _cacheItems.Add(item.gameObject);
        }
    }

    private void OnImportAddFile(ZipModelFileItem obj)
    {
        // Lower-casing makes the extension check case-insensitive; files of other types skip the
        // VMD checks.
        if (obj.filePath.ToLower().EndsWith(".vmd"))
        {
            var vmdType = VMDReader.GetVMDType(obj.filePath);
            // A type mismatch shows a tip and returns before HidePage, so the page stays open for
            // another pick.
            if (vmdType != VMD.VMDType.Motion && itemType == ItemType.Anim)
            {
                Content.Scritps.UIPageCtrl.Instance.ShowTips("please input avatar motion vmd file");
                return;
            }

            if (vmdType != VMD.VMDType.Face && itemType == ItemType.Emotion)
            {
                Content.Scritps.UIPageCtrl.Instance.ShowTips("please input emotion vmd file");
                return;
            }

            if (vmdType != VMD.VMDType.Camera && itemType == ItemType.CameraPose)
            {
                Content.Scritps.UIPageCtrl.Instance.ShowTips("please input camera motion vmd file");
                return;
            }
        }

        Content.Scritps.UIPageCtrl.Instance.HidePage("SelectZipModelPage");

        GlobalInteraction.OnImportOpendedProcess(Content.Scritps.ResItemDataManager.Instance.SaveResItem(obj.filePath, itemType), itemType);
    }

    private void OnSelectAllModel(GameObject obj)
    {
        Content.Scritps.UIPageCtrl.Instance.HidePage("SelectZipModelPage");

        ResItem resItem = null; ;
        var itemType = this.itemType;

        // One entry per type: a later file of the same type overwrites the earlier one, so every
        // typed file is saved but only the last one per type is passed to OnImportOpendedProcess.
        Dictionary<ItemType, ResItem> dict = new Dictionary<ItemType, ResItem>();
        foreach (var item in _cacheItems)
        {
            var filePath = item.GetComponent<ZipModelFileItem>().filePath;
            itemType = DictDataManager.Instance.GetItemTypeByFilePath(filePath);
            // Paths typed as ItemType.Count are neither saved nor imported.
            if (itemType != ItemType.Count)
            {
                resItem = Content.Scritps.ResItemDataManager.Instance.SaveResItem(filePath, itemType);
                dict[itemType] = resItem;
            }
        }

        foreach (var item in dict)
        {
            GlobalInteraction.OnImportOpendedProcess(item.Value, item.Key);
        }

        Content.Scritps.UIPageCtrl.Instance.HideImportPage();
    }

    public void ShowZipFile(string zipDir, ItemType _itemType)
    {
        itemType = _itemType;

        // GetSelectFileByItem throws NotImplementedException for a type outside its cases, before
        // any file is loaded.
        desc.text = TextManager.GetText(GetSelectFileByItem(itemType));
        importAll.text = TextManager.GetText(GetAllFileByItem(itemType));

        DoLoadFiles(zipDir);
    }

    private string GetAllFileByItem(ItemType type)
    {
        // Returns the same text key for every type.
        return "导入所有资源";
    }

    private string GetSelectFileByItem(ItemType type)
    {
        switch (type)
        {
            case ItemType.Avator:
                return "Select A Avatar";
            case ItemType.Anim:
                return "Select A Action";
            case ItemType.Emotion:
                return "Select A Emotion";
            case ItemType.CameraPose:
                return "Select A CameraPath";
            case ItemType.Music:
                return "Select A Music";
            case ItemType.Scene:
                return "Select A Scene";
            case ItemType.EnvColor:
                return "NOT SUPPORT";
            default:throw new NotImplementedException();
        }
    }
}
