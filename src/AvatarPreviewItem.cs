/*
 * Shows one avatar slot in a preview list. An empty slot shows the add image, and a filled slot
 * shows the avatar's name, a delete button and a head texture loaded through GlobalResManager.
 * Init stores the data and calls Reset. The delete button passes this GameObject to
 * onDeleteChange. While enabled, the item listens to onFreshResItem so it can reload the head when
 * a matching resource refreshes.
 */
using System;
using Content.Scritps;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MILAREL.UI;


public class AvatarPreviewItem : MonoBehaviour
{
    public SceneAvatarData      sceneAvatarData;
    public GameObject           selectImage;
    public GameObject           addImage;
    public GameObject           deleteBtn;
    public TMP_Text             nameText;
    public Action<GameObject>   onDeleteChange;
    public RawImage             head;

    void Start()
    {
        UGUIEventListener.Get(deleteBtn).onClick = OnDeleteObj;
    }

    private void OnDeleteObj(GameObject obj)
    {
        // The handler receives the item's GameObject, not its SceneAvatarData.
        onDeleteChange?.Invoke(this.gameObject);
        HideDelete();
    }

    /// <summary>
    /// Rebuilds the visuals from sceneAvatarData. The selection highlight is cleared in both
    /// branches, so a caller that wants the slot marked calls ShowSelect after Reset or Init.
    /// </summary>
    public void Reset()
    {
        if (sceneAvatarData == null)
        {
            ShowAdd();
            HideDelete();
            nameText.text = "";
        }
        else
        {
            HideAdd();
            ShowDelete();
            nameText.text = sceneAvatarData.avatar.showName;
            if (head)
            {
                // The texture arrives later through OnCall, which writes it into head. No load is
                // requested when no head RawImage is assigned.
                GlobalResManager.Instance.TryGetTexture2D(sceneAvatarData.avatar.fullHeadResUrl,
                    sceneAvatarData.avatar.isInner, OnCall);
            }
        }

        HideSelect();
    }

    public void Init(SceneAvatarData _sceneAvatarData)
    {
        sceneAvatarData = _sceneAvatarData;
        Reset();
    }

    /// <summary>
    /// Uses the given item's URL and inner flag rather than the stored avatar's, but keeps the
    /// stored name.
    /// </summary>
    public void FreshHead(ResItem resItem)
    {
        nameText.text = sceneAvatarData.avatar.showName;
        if (head)
        {
            GlobalResManager.Instance.TryGetTexture2D(resItem.fullHeadResUrl, resItem.isInner, OnCall);
        }
    }

    void OnCall(Texture2D obj)
    {
        head.texture = obj;
    }

    private void ShowDelete()
    {
        deleteBtn.SetActive(true);
    }

    public void HideDelete()
    {
        deleteBtn.SetActive(false);
    }

    public void HideSelect()
    {
        selectImage.gameObject.SetActive(false);
    }

    public void ShowSelect()
    {
        selectImage.gameObject.SetActive(true);
    }

    public void ShowAdd()
    {
        addImage.gameObject.SetActive(true);
    }

    public void HideAdd()
    {
        addImage.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        GlobalInteraction.onFreshResItem += OnLoadHeadFile;
    }

    private void OnDisable()
    {
        GlobalInteraction.onFreshResItem -= OnLoadHeadFile;
    }

    /// <summary>
    /// Both null checks let an empty slot ignore refresh events.
    /// </summary>
    private void OnLoadHeadFile(ResItem arg1, ItemType itemType)
    {
        if (sceneAvatarData == null)
        {
            return;
        }

        if (sceneAvatarData.avatar == null)
        {
            return;
        }

        // Items are matched by headResUrl, but the reload uses the refreshed item's fullHeadResUrl
        // and isInner.
        if (arg1.headResUrl == sceneAvatarData.avatar.headResUrl)
        {
            nameText.text = sceneAvatarData.avatar.showName;
            if (head)
            {
                GlobalResManager.Instance.TryGetTexture2D(arg1.fullHeadResUrl, arg1.isInner, OnCall);
            }
        }
    }
}
