// Stand-in for Kirurobo's UniWindowController: the window's transparency, a plain flag.
using UnityEngine;

namespace Kirurobo
{
    public class UniWindowController : MonoBehaviour
    {
        public static UniWindowController current { get; private set; }

        [SerializeField] private bool _isTransparent;

        /// <summary>
        /// This only stores the flag; the real setter changes the window itself.
        /// </summary>
        public bool isTransparent
        {
            get { return _isTransparent; }
            set { _isTransparent = value; }
        }

        private void Awake()
        {
            if (current == null)
                current = this;
        }

        private void OnDestroy()
        {
            if (current == this)
                current = null;
        }
    }
}
