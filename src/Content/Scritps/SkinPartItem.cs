/*
 * List row that reports toggle changes and delete clicks to its owner through two assignable
 * callbacks. It passes itself so the owner can read key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
    public class SkinPartItem : MonoBehaviour
    {
        public Toggle Toggle;
        public TMP_Text showText;
        public GameObject deleteBtn;
        public System.Action<SkinPartItem, bool> onToggleAction;
        public System.Action<SkinPartItem> onDeleteAction;

        public string key;
        // Start is called before the first frame update
        void Start()
        {
            Toggle.onValueChanged.AddListener(OnToggle);
            MILAREL.UI.UGUIEventListener.Get(deleteBtn).onClick = OnDelete;
        }

        private void OnDelete(GameObject obj)
        {
            onDeleteAction?.Invoke(this);
        }

        private void OnToggle(bool arg0)
        {
            onToggleAction?.Invoke(this, arg0);
        }

        public void Init(string key,string showName,bool select)
        {
            this.key = key;
            showText.text = showName;
            // Setting the state without notification means Init never calls onToggleAction; only
            // user toggles do.
            Toggle.SetIsOnWithoutNotify(select);
        }
    }
}
