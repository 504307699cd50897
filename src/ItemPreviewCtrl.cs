/*
 * Builds a grid of resource previews for the item type chosen by a toggle, whose name must parse
 * as an ItemType member. Selecting a preview raises the static itemSelect event, hands the
 * resource to the matching item controller and marks only that preview as selected. The grid is
 * rebuilt from DictDataManager on a toggle change, a deletion, a fresh-preview message or an
 * import. The up and down buttons switch between a one-row and a three-row layout.
 */
using System;
using System.Collections.Generic;
using Content.Scritps;
using Content.Scritps.Ctrl.ItemCtrl;
using UnityEngine;
using UnityEngine.UI;
using MILAREL.UI;

public class ItemPreviewCtrl : MonoBehaviour
{
    public ItemPreview itemPreview;
    public GridLayoutGroup gridLayoutGroup;

    public UIToggleGroupComponent toggleGroupComponent;

    public ScrollRect scrollRect;

    public GameObject up;
    public GameObject down;

    /// <summary>
    /// Static, so a listener such as the chat page hears selections from every instance.
    /// </summary>
    public static Action<ResItem, ItemType> itemSelect;

    /// <summary>
    /// Raised with the item type after a toggle has loaded its items.
    /// </summary>
    public static Action<ItemType> toggleSelect;

    /// <summary>
    /// Preview clones now in the grid, used for lookup and for clearing selection; every LoadItems
    /// rebuilds the list.
    /// </summary>
    private List<GameObject> _cacheItems = new List<GameObject>();

    private bool showExtend = false;

    /// <summary>
    /// Three-row layout: the scroll area becomes 390 high and the toggles move to y 464, above the
    /// taller grid.
    /// </summary>
    [ContextMenu("ShowExtend")]
    public void ShowExtend()
    {
        showExtend = true;
        var rectTransform = scrollRect.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 390);
        gridLayoutGroup.GetComponent<GridSizeAdapt>().SetCellRowOrColNum(3);
        var rect = toggleGroupComponent.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 464);
    }

    /// <summary>
    /// One-row layout: the scroll area becomes 150 high and the toggles sit at y 224.
    /// </summary>
    [ContextMenu("ShowSingle")]
    public void ShowSingle()
    {
        showExtend = true;
        var rectTransform = scrollRect.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 150);
        gridLayoutGroup.GetComponent<GridSizeAdapt>().SetCellRowOrColNum(1);
        var rect = toggleGroupComponent.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 224);
    }

    /// <summary>
    /// Starts in the one-row layout with only the up button visible and loads the items of the
    /// first toggle.
    /// </summary>
    private void Start()
    {
        toggleGroupComponent.DoLoad(OnToggle);
        itemPreview.gameObject.SetActive(false);
        UGUIEventListener.Get(up).onClick += OnUp;
        UGUIEventListener.Get(down).onClick += OnDown;

        ShowSingle();
        up.SetActive(true);
        down.SetActive(false);

        OnToggle(0);
    }

    private void OnDown(GameObject obj)
    {
        ShowSingle();
        up.SetActive(true);
        down.SetActive(false);
    }

    private void OnUp(GameObject obj)
    {
        ShowExtend();
        up.SetActive(false);
        down.SetActive(true);
    }

    private void OnEnable()
    {
        GlobalInteraction.onimportOpenedProcess += OnImportOpenedProcess;
        GlobalInteraction.Register(GlobalInteractionMessageId.FreshPreviewItemUIEvent, OnFreshPreviewItemUIEvent);
    }

    /// <summary>
    /// Reloads the type of the current toggle; nothing happens when no toggle is current or its
    /// name does not parse as an ItemType.
    /// </summary>
    private object OnFreshPreviewItemUIEvent(object arg)
    {
        var currentToggle = toggleGroupComponent.GetCurrentToggle();
        if (currentToggle == null)
        {
            return null;
        }

        if (Enum.TryParse(currentToggle.name, out ItemType itemType))
        {
            LoadItems(itemType);
        }

        return null;
    }

    private void OnDisable()
    {
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.FreshPreviewItemUIEvent, OnFreshPreviewItemUIEvent);
        GlobalInteraction.onimportOpenedProcess -= OnImportOpenedProcess;
    }

    /// <summary>
    /// Rebuilds the imported type, then selects the imported resource if a preview holds the same
    /// reference; otherwise nothing is selected.
    /// </summary>
    private void OnImportOpenedProcess(ResItem obj, ItemType itemType)
    {
        LoadItems(itemType);
        var item = FindItemByRes(obj);
        if (item != null)
        {
            OnSelectItem(item);
        }
    }

    private ItemPreview FindItemByRes(ResItem resItem)
    {
        foreach (var go in _cacheItems)
        {
            var comp = go.GetComponent<ItemPreview>();
            if (comp.resItem == resItem)
            {
                return comp;
            }
        }

        return null;
    }

    /// <summary>
    /// Resets the controller state before loading. Items load and the toggle event fires only when
    /// the name parses: a toggle named "Avator" loads avatars, while a name that does not parse
    /// loads nothing.
    /// </summary>
    private void OnToggle(int obj)
    {
        Debug.LogWarning("toggle:" + obj);
        var g = toggleGroupComponent.GetToggleByIndex(obj);
        VRMInstanceCtrl.Instance.ResetCtrlState();
        if (Enum.TryParse(g.name, out ItemType itemT))
        {
            LoadItems(itemT);
            toggleSelect?.Invoke(itemT);
        }
    }

    private void LoadItems(ItemType itemType)
    {
        var resItems = GetResItems(itemType);
        LoadItems(resItems, itemType);
    }

    /// <summary>
    /// Each clone's click and delete handlers capture that clone, so a click acts on the preview it
    /// belongs to.
    /// </summary>
    private void LoadItems(List<ResItem> items, ItemType itemType)
    {
        DestroyItems();

        foreach (var resItem in items)
        {
            var preview = Instantiate(itemPreview, gridLayoutGroup.transform);
            preview.Init(resItem, itemType);
            preview.gameObject.SetActive(true);
            _cacheItems.Add(preview.gameObject);
            UIScroolRectItemIns.Get(preview.gameObject).onClick = (o) => { OnSelectItem(preview); };
            UGUIEventListener.Get(preview.deleteBtn).onClick = (o) => { OnDeleteItem(preview); };
        }
    }

    /// <summary>
    /// Built-in resources are never removed, which matches their hidden delete button.
    /// </summary>
    private void OnDeleteItem(ItemPreview item)
    {
        if (item.resItem.isInner)
        {
            return;
        }

        DictDataManager.Instance.RemoveLocalResItem(item.resItem.resUrl, item.itemType);

        LoadItems(item.itemType);
    }

    /// <summary>
    /// The order is kept: the event is raised, every frame is cleared, the item controller is told,
    /// an avatar choice plays the default pose, and only then is the chosen frame shown.
    /// </summary>
    private void OnSelectItem(ItemPreview itemPreview)
    {
        itemSelect?.Invoke(itemPreview.resItem, itemPreview.itemType);
        HideSelect();
        VRMInstanceCtrl.Instance.GetItemCtrl(itemPreview.itemType).OnSelectItem(itemPreview.resItem);
        if (itemPreview.itemType == ItemType.Avator)
        {
            VRMInstanceCtrl.Instance.GetItemCtrl(ItemType.Anim).PlayRes(DictDataManager.Instance.DefaultPose);
        }

        itemPreview.ShowSelect();
    }

    private void HideSelect()
    {
        foreach (var go in _cacheItems)
        {
            go.GetComponent<ItemPreview>().HideSelect();
        }
    }


    private void DestroyItems()
    {
        foreach (var go in _cacheItems)
        {
            Destroy(go);
        }

        _cacheItems.Clear();
    }

    private List<ResItem> GetResItems(ItemType itemType)
    {
        return DictDataManager.Instance.GetResItems(itemType);
    }
}
