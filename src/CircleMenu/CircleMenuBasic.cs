using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CircleMenu.Utils;

namespace CircleMenu
{
    public class CircleMenuBasic: MonoBehaviour
    {
        [Header("Root")]
        [SerializeField] private GameObject _root;
        CanvasGroup _canvasGroup;

        /// <summary>
        /// Stops any running fade first so an earlier fade cannot keep changing alpha against the
        /// new one. A hidden root is switched off only after it has faded out.
        /// </summary>
        protected void SetActive(bool value)
        {
            if (value)
                _root.SetActive(true);
            StopAllCoroutines();
            StartCoroutine(value? Fade.In(_canvasGroup, 1f, 0.5f) : FadeOutAndHide());
        }

        private IEnumerator FadeOutAndHide()
        {
            yield return Fade.Out(_canvasGroup, 0f, 0.5f);
            _root.SetActive(false);
        }

        private void Awake()
        {
            // The group is added at runtime and starts transparent, so the first fade-in starts
            // from zero.
            _canvasGroup = _root.AddComponent<CanvasGroup>();
            _canvasGroup.alpha = 0f;
            SetActive(false);
        }
    }
}
