/*
 * Keeps the CanvasScaler on this same GameObject matched to screen orientation, in edit mode as
 * well as play mode. Start applies it once, then LateUpdate re-applies it only when the
 * width-versus-height comparison no longer agrees with the cached portrait flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MILAREL.UI{
    [ExecuteAlways]
    public class AutoCanvasScaler : MonoBehaviour
        {
            private bool portrait;

            private void Start()
            {
                OnScreenOrientationChanged();
            }

            private void LateUpdate()
            {
                // The comparison uses <=, so a square screen counts as portrait.
                if ((Screen.width <= Screen.height) != portrait)
                {
                    OnScreenOrientationChanged();
                }
            }

            private void OnScreenOrientationChanged()
            {
                portrait = (Screen.width <= Screen.height);

                // Landscape uses a 1920x1080 reference and portrait uses 1080x1080.
                GetComponent<CanvasScaler>().referenceResolution = !portrait ?
                    new Vector2(1920f, 1080f) : new Vector2(1080f, 1080f);
            }
        }
}
