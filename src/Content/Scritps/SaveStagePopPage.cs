/*
 * Popup that asks for a name. Show resets the input, sets the prompt and stores one callback.
 * Either button hides the page, then calls that callback with true or false and the typed text.
 */
using TMPro;
using UnityEngine;

namespace Content.Scritps
{
    public class SaveStagePopPage : MonoBehaviour
    {
        public TMP_Text desc; // 提示的描述
        public TMP_InputField tMPInputField;
        public GameObject yesBtn;
        public GameObject noBtn;
        System.Action<bool, string> onCall;
        void Start()
        {
            MILAREL.UI.UGUIEventListener.Get(yesBtn).onClick = OnYes;
            MILAREL.UI.UGUIEventListener.Get(noBtn).onClick = OnNo;
        }

        private void OnNo(GameObject obj)
        {
            UIPageCtrl.Instance.HidePage("SaveStagePopPage");
            // The typed text is passed on No as well, so callers must check the flag before using
            // it.
            onCall?.Invoke(false, tMPInputField.text);
        }

        private void OnYes(GameObject obj)
        {
            UIPageCtrl.Instance.HidePage("SaveStagePopPage");
            onCall?.Invoke(true, tMPInputField.text);
        }

        public void Show(string _desc, System.Action<bool, string> _onCall)
        {
            gameObject.SetActive(true);
            desc.text = _desc;
            tMPInputField.text = "";
            this.onCall = _onCall;
        }
    }
}
