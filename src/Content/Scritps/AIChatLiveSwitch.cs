using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
    /// <summary>
    /// The circle-menu item that switches between chat and live mode: its label, its icon and the two
    /// icons it shows.
    /// </summary>
    public class AIChatLiveSwitch : MonoBehaviour
    {
        public TMP_Text desc;
        public Image icon;
        public Sprite chat;
        public Sprite live;
    }
}
