/*
 * Swaps between two icons each time the Button on the same object is clicked. _iconShow is visible
 * at start, and every click flips which of the two images is active.
 */
using UnityEngine;
using UnityEngine.UI;
using CircleMenu.Utils;

namespace CircleMenu
{
    public class CircleMenuSpriteSwipe : MonoBehaviour
    {
        [SerializeField] private Image _iconShow;
        [SerializeField] private Image _iconHide;

        /// <summary>
        /// True while _iconHide is the visible icon; flipped on each click.
        /// </summary>
        private bool _isShow = false;

        void Start()
        {
            var button = GetComponent<Button>();

            _iconHide.gameObject.SetActive(false);
            _iconShow.gameObject.SetActive(true);

            // With no Button, the show icon simply stays visible.
            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    if (_isShow)
                    {
                        _isShow = false;
                        _iconHide.gameObject.SetActive(false);
                        _iconShow.gameObject.SetActive(true);
                    }
                    else
                    {
                        _isShow = true;
                        _iconShow.gameObject.SetActive(false);
                        _iconHide.gameObject.SetActive(true);
                    }
                });
            }
        }

    }
}
