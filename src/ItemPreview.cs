/*
 * Shows one resource as a grid cell: its name, a head image loaded through a callback, a selection
 * frame and a delete button. While enabled it listens for resource refreshes and reloads the name
 * and image only when the refreshed item is the same reference it holds.
 */
using Content.Scritps;
using Content.Scritps.Ctrl.ItemCtrl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemPreview : MonoBehaviour
{
    public ResItem resItem;
    public ItemType itemType;
    public Image frameImage;
    public Image lockImage;
    public RawImage headImage;

    public GameObject deleteBtn;

    public TMP_Text text;

    private void OnEnable()
    {
        GlobalInteraction.onFreshResItem += OnLoadHeadFile;
    }

    private void OnDisable()
    {
        GlobalInteraction.onFreshResItem -= OnLoadHeadFile;
    }

    private void OnLoadHeadFile(ResItem arg1, ItemType arg2)
    {
        if (arg1 == resItem)
        {
            text.text = resItem.showName;
            // headImage is optional; a cell without it shows only the name.
            if (headImage)
            {
                GlobalResManager.Instance.TryGetTexture2D(resItem.fullHeadResUrl, resItem.isInner, OnCall);
            }
        }
    }

    public void Init(ResItem resItem, ItemType itemType)
    {
        this.resItem = resItem;
        this.itemType = itemType;

        text.text = resItem.showName;
        if (headImage)
        {
            GlobalResManager.Instance.TryGetTexture2D(resItem.fullHeadResUrl, resItem.isInner, OnCall);
        }

        // Every cell starts unselected, and the delete button appears only for resources that are
        // not built in.
        HideSelect();

        deleteBtn.SetActive(!resItem.isInner);
    }

    private void OnCall(Texture2D obj)
    {
        headImage.texture = obj;
    }


    public void HideSelect()
    {
        frameImage.gameObject.SetActive(false);
    }

    public void ShowSelect()
    {
        frameImage.gameObject.SetActive(true);
    }
}
