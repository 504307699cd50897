/*
 * Runs a radial menu. Each item passes pointer clicks and pointer enter/exit to delegates. The
 * menu subscribes to all of its buttons and remembers the item entered most recently. When a new
 * item is entered, the menu shows that item's tip and submenu, and it hides the previous item's
 * tip and submenu unless the new item belongs to that submenu. The menu relays clicks through
 * OnClick to the controller, which writes the clicked item's ToString into a label. ShowMenu
 * converts a screen position into canvas units and clamps it so the whole menu stays on the
 * canvas.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Content.Scritps
{
  public class AICircleItem : MonoBehaviour,
    IPointerClickHandler, IEventSystemHandler,
    IPointerEnterHandler, IPointerExitHandler
  {

    public Action<AICircleItem> click;
    public GameObject enterTips;
    public GameObject subMenu;

    /// <summary>
    /// The empty default keeps Array.Exists in the menu working for items without a submenu. Start
    /// replaces it with the AICircleItems found under subMenu.
    /// </summary>
    public AICircleItem[] childs = new AICircleItem[] { };
    public Action<AICircleItem, bool> onEnter;

    void Start()
    {
      if (subMenu != null)
      {
        childs = subMenu.GetComponentsInChildren<AICircleItem>();
      }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
      click?.Invoke(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      onEnter?.Invoke(this, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      // Exit reports false, and the menu ignores it. Highlights change only when another item is
      // entered.
      onEnter?.Invoke(this, false);
    }
    public void ShowTip(bool b)
    {
      // enterTips must be assigned, because it is used without a null check, unlike subMenu.
      enterTips.SetActive(b);
    }

    public void ShowSubMenu(bool b)
    {
      if (subMenu != null)
      {
        subMenu.SetActive(b);
      }
    }
  }
  public class AICircleMenu : MonoBehaviour
  {
    public AICircleItem[] buttons;
    public Action<AICircleItem> OnClick;

    // Start is called before the first frame update
    void Start()
    {
      foreach (var item in buttons)
      {
        item.click += OnClickCall;
        item.onEnter += OnEnaterCall;
      }
    }
    AICircleItem currentCircleItem;
    private void OnEnaterCall(AICircleItem arg1, bool arg2)
    {
      if (arg2)
      {
        if (currentCircleItem != null)
        {
          // Entering one of the current item's submenu children keeps the parent's tip and submenu
          // open, so the pointer can move into the submenu. Entering any other item closes them.
          if (!Array.Exists(currentCircleItem.childs, x => x == arg1))
          {
            currentCircleItem.ShowTip(false);
            currentCircleItem.ShowSubMenu(false);
          }
        }
        // The last entered item becomes current even when it is a child. A later sibling entry
        // then compares against the child's own childs.
        currentCircleItem = arg1;

        arg1.ShowTip(true);
        arg1.ShowSubMenu(true);
      }
    }

    private void OnClickCall(AICircleItem obj)
    {
      OnClick?.Invoke(obj);
    }

    public void OnEnable()
    {
      // Every time the menu is enabled, all tips and submenus start hidden and nothing is current.
      foreach (var item in buttons)
      {
        item.ShowSubMenu(false);
        item.ShowTip(false);
      }
      currentCircleItem = null;
    }

    public void ShowMenu(Vector2 position)
    {
      var rectTransform = GetComponent<RectTransform>();
      if (rectTransform)
      {
        var canvasSize = UIPageCtrl.Instance.GetComponent<RectTransform>().sizeDelta;
        // Screen pixels are scaled to canvas units by the width ratio. For example, with a canvas
        // 1920 wide on a 960-pixel screen, (100, 50) becomes (200, 100).
        var menuPos = position * (canvasSize.x / Screen.width);
        float w = rectTransform.rect.width;
        float h = rectTransform.rect.height;
        // Clamps the center so the whole menu stays within the canvas.
        menuPos.y = Mathf.Max(Mathf.Min(menuPos.y, canvasSize.y - h / 2), h / 2);
        menuPos.x = Mathf.Max(Mathf.Min(menuPos.x, canvasSize.x - w / 2), w / 2);
        // The centre pivot and bottom-left anchors make anchoredPosition the menu centre measured
        // from the canvas's bottom-left corner, which matches the clamped values above.
        rectTransform.pivot = Vector2.one * 0.5f;
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.zero;
        rectTransform.anchoredPosition = menuPos;
        rectTransform.gameObject.SetActive(true);
      }
    }
  }

  public class AICircleMenuController : MonoBehaviour
  {
    [Header("Menu")]
    [SerializeField]
    AICircleMenu _circleMenu;
    [Header("Buttons")]
    [SerializeField]
    UnityEngine.UI.Button _btnMainMenu;
    [Header("Texts")]
    [SerializeField]
    TMPro.TMP_Text _txtMenu;

    // Start is called before the first frame update
    void Start()
    {
      // The main menu button hides the controller's own GameObject.
      _btnMainMenu.onClick.AddListener(() => { gameObject.SetActive(false); });
      _circleMenu.OnClick += OnClick;
    }

    private void OnClick(AICircleItem menu)
    {
      if (_txtMenu != null)
      {
        _txtMenu.text = menu.ToString();
      }
    }
  }

}
