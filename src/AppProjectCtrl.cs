/*
 * Lists saved app projects in a grid, with one cloned row per project except the one whose file
 * name equals the current app name, and lets each row open or delete its project. DoLoadFiles
 * destroys the previous clones before making new ones, and both row callbacks rebuild the list
 * afterwards. The static currentStageChanged event is shared with the settings page, which raises
 * it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class AppProjectCtrl : MonoBehaviour
{
    public AppProjectItem wifiFileItem;
    public GridLayoutGroup gridLayoutGroup;

    private ItemType itemType;
    public static Action currentStageChanged;

    void Start()
    {
        wifiFileItem.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        DoLoadFiles();
    }

    public void ShowFiles()
    {
        DoLoadFiles();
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
    /// Holds every clone made by DoLoadFiles so the next rebuild can destroy them; Unity's Destroy
    /// is deferred to the end of the frame, but the list is cleared at once.
    /// </summary>
    List<GameObject> _cacheItems = new List<GameObject>();
    void DoLoadFiles()
    {
        DoDestroyFiles();

        var files = DictDataManager.Instance.GetAppProjects();

        var currentAppName =DictDataManager.Instance.GetSys().curAppName;

        for (int i = 0; i < files.Length; i++)
        {
            var appName = Path.GetFileName(files[i]);
            // Only the file name is compared, so a project at any path whose name equals
            // curAppName is left out.
            if (appName.Equals(currentAppName))
                continue;

            var item = UnityEngine.Object.Instantiate(wifiFileItem);
            item.gameObject.SetActive(true);

            item.Init(files[i]);

            var trans = item.transform;
            trans.SetParent(gridLayoutGroup.transform);
            Content.Scritps.Util.ResetTrans(trans);

            item.onAddAction += OnOpenFile;
            item.onDeleteAction += OnDeleteFile;

            _cacheItems.Add(item.gameObject);
        }
    }

    private void OnDeleteFile(AppProjectItem obj)
    {
        File.Delete(obj.filePath);
        DoLoadFiles();
    }

    private void OnOpenFile(AppProjectItem obj)
    {
        Content.Scritps.VRMInstanceCtrl.Instance.OpenApp(obj.filePath);
        currentStageChanged?.Invoke();

        DoLoadFiles();
    }
}
