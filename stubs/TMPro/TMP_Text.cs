// Stand-in for TextMeshPro: TMP_Text and TextMeshProUGUI, holding their text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // Not abstract here (TextMeshPro's is), so that the prefab loader can fill a TMP_Text field with a text of its own.
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
