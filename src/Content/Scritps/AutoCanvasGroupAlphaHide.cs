/*
 * Shows a CanvasGroup when the left mouse button is pressed or idleCollider is clicked, then hides
 * it again after three seconds without another press. Only one hide timer runs at a time, and it
 * is held in idleCoroutine.
 */
using System.Collections;
using UnityEngine;

namespace Content.Scritps
{
    public class AutoCanvasGroupAlphaHide : MonoBehaviour
    {
        public GameObject idleCollider; //拖动 播放的UI
        public CanvasGroup playContent;

        Coroutine idleCoroutine;

        void Start()
        {
   

            MILAREL.UI.UGUIEventListener.Get(idleCollider).onClick = OnIdleClick;

        }

        // Update is called once per frame
        public void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                ResetIdle();
            }
        }

        private void OnIdleClick(GameObject obj)
        {
            ResetIdle();
        }

        public void ResetIdle()
        {
            playContent.alpha = 1;

            // Stopping the old timer restarts the countdown. Presses at 0 s and 2 s hide the
            // content at 5 s, not 3 s.
            if (idleCoroutine != null)
            {
                StopCoroutine(idleCoroutine);
                idleCoroutine = null;
            }

            idleCoroutine = StartCoroutine(_ResetIdle());
        }

        private void StopCor()
        {
            if (idleCoroutine != null)
            {
                StopCoroutine(idleCoroutine);
                idleCoroutine = null;
            }
        }

        IEnumerator _ResetIdle()
        {
            yield return new WaitForSeconds(3);
            playContent.alpha = 0;

        }

        public void ResetAlpha()
        {
            StopCor();
            playContent.alpha = 0;

        }
    }
}
