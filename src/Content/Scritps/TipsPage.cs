/*
 * Tip popup: ShowTips looks the key up through TextManager and shows the result, and closing
 * destroys the popup instead of hiding it.
 */
using TMPro;
using UnityEngine;

namespace Content.Scritps
{
    public class TipsPage : MonoBehaviour
    {
        public TMP_Text desc;
        public GameObject closeBtn;

        void Start()
        {
            MILAREL.UI.UGUIEventListener.Get(closeBtn).onClick = (o) => { Object.Destroy(this.gameObject); };
        }

        public void ShowTips(string key)
        {
            string showingContent = TextManager.GetText(key);
            this.gameObject.SetActive(true);
            desc.text = showingContent;
        }
    }
}
