/*
 * Keeps a grid of avatar preview tiles that mirrors the current app's avatar list, plus one
 * trailing empty tile used for adding. Fresh rebuilds the tiles and selects the first one.
 * Clicking the empty tile clones the selected entry into a new avatar; clicking a filled tile
 * selects it and plays its avatar. Resource selections are written into the selected entry or into
 * the app data. The selection is first set by Fresh, so Fresh must run before OnResItemSelect or
 * the getters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MILAREL.UI;

namespace Content.Scritps
{
public class AvatarPreviewCtrl : MonoBehaviour
{
    public AvatarPreviewItem itemPreview;
    public GridLayoutGroup  gridLayoutGroup;
    /// <summary>
    /// Tiles in grid order; tile i shows avatarDatas[i], and the last tile is the empty add tile.
    /// </summary>
    List<AvatarPreviewItem> _avatarPreviewItems=new List<AvatarPreviewItem>();
    AvatarPreviewItem _avatarPreviewItem;
    public Action<SceneAvatarData> onSelectSceneAvatar;
    void Start()
    {
        itemPreview.gameObject.SetActive(false);
    }

    /// <summary>
    /// Avatar, pose and emotion are written to the selected tile's entry, and an avatar also
    /// refreshes the tile's head image. Music, environment colour and camera pose go to the current
    /// app, and any other type throws. Every handled path returns false.
    /// </summary>
    public bool OnResItemSelect(ResItem resItem,ItemType itemType)
    {
        var ischange = false;
        if (itemType==ItemType.Avator)
        {
            _avatarPreviewItem.sceneAvatarData.avatar = resItem;
            _avatarPreviewItem.FreshHead(resItem);
            return ischange;
        }
            
        if (itemType==ItemType.Anim)
        {
            _avatarPreviewItem.sceneAvatarData.pose = resItem;
            return ischange;
        }

        if (itemType==ItemType.Emotion)
        {
            _avatarPreviewItem.sceneAvatarData.emotion = resItem;
            return ischange;
        }
        if (itemType==ItemType.Music)
        {
            DictDataManager.Instance.GetCurApp().musicResItem = resItem;
            return ischange;
        }
        if (itemType==ItemType.EnvColor)
        {
            DictDataManager.Instance.GetCurApp().envColorResItem = resItem;
            return ischange;
        }
        if (itemType==ItemType.CameraPose)
        {
            DictDataManager.Instance.GetCurApp().cameraResItem = resItem;
            return ischange;
        }

        throw new ArgumentOutOfRangeException(nameof(itemType));
    }
    private void OnClick(GameObject obj)
    {
        // A tile with no data is the trailing add tile.
        if (obj.GetComponent<AvatarPreviewItem>().sceneAvatarData==null)
        {
            OnAddObj(obj);
        }
        else
        {
            OnSelectObj(obj);
        }
        
        
    }

    private void OnDeleteCurObj(GameObject obj)
    {
        var item=obj.GetComponent<AvatarPreviewItem>();
        // If the manager rejects the removal nothing changes; otherwise the grid is rebuilt, which
        // moves the selection back to the first tile.
        var isSuccess=DictDataManager.Instance.RemoveAvatar(item.sceneAvatarData);
        if (!isSuccess)
        {
            return;
        }
        Fresh();
    }

    private void OnAddObj(GameObject obj)
    {
        // The new entry is a clone of the selected one, so it starts with that avatar's settings.
        // Once the manager accepts it, the clicked add tile becomes the selected entry and a new
        // empty tile is appended after it.
        var newSceneData=_avatarPreviewItem.sceneAvatarData.Clone();
       
        var isSuccess=DictDataManager.Instance.AddAvatar(newSceneData);
        if (!isSuccess)
        {
            return;
        }
        _avatarPreviewItem.Reset();
        var item=obj.GetComponent<AvatarPreviewItem>();
        item.Init(newSceneData);
        item.ShowSelect();
        
        _avatarPreviewItem = item;
        NewObject();
        
    }
    private void OnSelectObj(GameObject obj)
    {
        HideState();
        var item=obj.GetComponent<AvatarPreviewItem>();
        item.ShowSelect();
        _avatarPreviewItem = item;
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().PlayRes(item.sceneAvatarData.avatar,ItemType.Avator);
        
        onSelectSceneAvatar?.Invoke(item.sceneAvatarData);
    }

    public void HideState()
    {
        for (var i = 0; i < _avatarPreviewItems.Count; i++)
        {
            _avatarPreviewItems[i].HideSelect();
        }
    }


    public SceneAvatarData Fresh()
    {
        foreach (var item in _avatarPreviewItems)
        {
            Destroy(item.gameObject);
        }
        _avatarPreviewItems.Clear();
        var avatarResDatas = DictDataManager.Instance.GetCurApp().avatarDatas;
        for (int i = 0; i < avatarResDatas.Count; i++)
        {
            // Because the list was just cleared, this creates one tile per entry. The first tile's
            // delete button is hidden, so the first avatar can't be removed from this grid.
            if (_avatarPreviewItems.Count <= i)
            {
                NewObject();
            }
            _avatarPreviewItems[i].Init(avatarResDatas[i]);

            if (i == 0)
            {
                _avatarPreviewItems[i].HideDelete();
            }
        }

        // Appends the trailing add tile; for example, 3 entries give 4 tiles.
        if (_avatarPreviewItems.Count == avatarResDatas.Count)
        {
            NewObject();
        }
        _avatarPreviewItems[0].ShowSelect();
        _avatarPreviewItem = _avatarPreviewItems[0];
        var charCrtl=HomeInstanceCtrl.Instance.GetSceneAvatarCtrl();
        // Plays the first entry's avatar, followed by the default pose.
        charCrtl.PlayRes(_avatarPreviewItem.sceneAvatarData.avatar,ItemType.Avator);
        var pose=DictDataManager.Instance.DefaultPose;
        charCrtl.PlayRes(pose,ItemType.Anim);

        return _avatarPreviewItem.sceneAvatarData;
        

    }

    void NewObject()
    {
        
        // Creates the tile under the grid as an empty tile and wires its click and delete handlers
        // before showing it.
        var obj=Instantiate(itemPreview, gridLayoutGroup.transform, true);
        obj.Init(null);
        UIScroolRectItemIns.Get(obj.gameObject).onClick = OnClick;
        obj.onDeleteChange = OnDeleteCurObj;
        obj.gameObject.SetActive(true);
        _avatarPreviewItems.Add(obj);
    }

    public SceneAvatarData GetSelectSceneAvatarData()
    {
        return _avatarPreviewItem.sceneAvatarData;
    }

    public AvatarPreviewItem GetSelectAvatar()
    {
        return _avatarPreviewItem;
    }
}
}
