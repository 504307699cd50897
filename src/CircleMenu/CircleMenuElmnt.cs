/*
 * Menu entry that raises OnClick with its configured EMenu value when its Button is clicked. It
 * tints its icon white when active and gray otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CircleMenu
{
    public class CircleMenuElmnt:MonoBehaviour
    {
        public event Action<EMenu> OnClick;

        [SerializeField] private Image _imgIcon;
        [SerializeField] private EMenu _menu;
        void Start()
        {
            var button = GetComponent<Button>();
            // Without a Button on the same object, this entry never raises OnClick.
            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    OnClick?.Invoke(_menu);
                });
            }
        }

        public void SetColor(bool active)
        {
            if (active)
            {
                _imgIcon.color = Color.white;
            }
            else
            { 
                _imgIcon.color = Color.gray;
            }
        }
    }
}
