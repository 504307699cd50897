/*
 * Lists the recently opened zip directories as cloned items in a grid and rebuilds the whole list
 * after each import, deletion or ShowFiles call. The item type given to ShowFiles is kept, so
 * refreshes triggered by import events and the model selection opened from an item both use it.
 */
using System.Collections.Generic;
using System.IO;
using Content.Scritps;
using Content.Scritps.Ctrl.ItemCtrl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ImportFromLocalCtrl : MonoBehaviour
{
    public LocalOpenedFileItem wifiFileItem;
    public GridLayoutGroup gridLayoutGroup;

    public TMP_Text wifiAddress;

    /// <summary>
    /// Last type passed to ShowFiles; it holds the enum default until ShowFiles runs.
    /// </summary>
    private ItemType itemType;

    /// <summary>
    /// Clones created by DoLoadFiles, destroyed and cleared before each rebuild.
    /// </summary>
    private List<GameObject> _cacheItems = new List<GameObject>();

    // Start is called before the first frame update
    private void Start()
    {
        wifiFileItem.gameObject.SetActive(false);
        // Removed in OnDestroy, so a destroyed instance receives no import events.
        GlobalInteraction.onImportZipDir += OnFileImported;
    }

    private void OnDestroy()
    {
        GlobalInteraction.onImportZipDir -= OnFileImported;
    }

    private void OnFileImported(string unZipDir)
    {
        ShowFiles(itemType);
    }

    public void ShowFiles(ItemType _itemType)
    {
        itemType = _itemType;
        DoLoadFiles();
    }

    /// <summary>
    /// Each rebuild first destroys the previous clones, then creates one item per stored directory
    /// in stored order, each with fresh add and delete handlers.
    /// </summary>
    private void DoLoadFiles()
    {
        DoDestroyFiles();
        var zipDirs = DictDataManager.Instance.GetLastedOpenedZipDirs();

        for (var i = 0; i < zipDirs.Length; i++)
        {
            var item = Instantiate(wifiFileItem);
            item.gameObject.SetActive(true);
            item.Init(zipDirs[i]);
            var trans = item.transform;
            trans.SetParent(gridLayoutGroup.transform);
            trans.ResetTrans();
            item.onAddAction += OnImportAddFile;
            item.onDeleteAction += OnDeleteFile;
            _cacheItems.Add(item.gameObject);
        }
    }

    private void OnDeleteFile(LocalOpenedFileItem obj)
    {
        // Removes the entry from the stored list and rebuilds, so the grid keeps matching the
        // stored data.
        DictDataManager.Instance.RemoveLastedOpenedZipDirs(obj.zipDirPath);
        DoLoadFiles();
    }

    private void OnImportAddFile(LocalOpenedFileItem obj)
    {
        // Stored paths are relative and are resolved against the persistent data folder before the
        // model selection opens.
        UIPageCtrl.Instance.ShowZipModelSelect(Path.Combine(Application.persistentDataPath, obj.zipDirPath), itemType);
    }

    private void DoDestroyFiles()
    {
        foreach (var item in _cacheItems)
        {
            Destroy(item);
        }

        _cacheItems.Clear();
    }
}
