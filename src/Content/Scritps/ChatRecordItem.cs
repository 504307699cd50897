/*
 * Shows one chat message as a bubble with text, role label and role icon. User messages are placed
 * on the right and all other roles on the left. Clicking the item copies its text to the system
 * clipboard. AddMessage appends text, so a reply can be built up piece by piece, while SetMessage
 * replaces it.
 */
using TMPro;
using ChatGPTWrapper;
using UnityEngine;
using UnityEngine.UI;
using MILAREL.UI;

namespace Content.Scritps
{
    public class ChatRecordItem : MonoBehaviour
    {
        public TMP_Text messag;
        public TMP_Text role;
        public Image roleImage;
        public Image chatState;
        public Transform rolePosRoot;
        public Transform left;
        public Transform right;
        public Sprite roleSprite;
        public Sprite systemSprite;
        public Sprite assistantSprite;
        public GameObject editorTip;

        private void Start()
        {
            UIScroolRectItemIns.Get(gameObject).onClick = OnClick;
        }

        void OnClick(GameObject obj)
        {
            GUIUtility.systemCopyBuffer = messag.text;
        }

        public void Init(ChatGPTWrapper.Message record)
        {
            messag.text = record.content;
            role.text = record.role;
            if (record.role == "user")
            {
                // Reparenting rolePosRoot under one of the two anchors decides which side the
                // bubble sits on.
                rolePosRoot.SetParent(right);
            }
            else
            {
                rolePosRoot.SetParent(left);
            }

            Util.ResetTrans(rolePosRoot);
            // After ResetTrans, the anchored position is also zeroed so the root sits exactly on
            // its new anchor.
            rolePosRoot.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            // Roles other than system, assistant or user keep whatever sprite the image already
            // had.
            if (record.role == "system")
            {
                roleImage.sprite = systemSprite;
            }
            else if (record.role == "assistant")
            {
                roleImage.sprite = assistantSprite;
            }
            else if (record.role == "user")
            {
                roleImage.sprite = roleSprite;
            }
        }

        public void AddMessage(string s)
        {
            messag.text += s;
        }

        public void SetMessage(string text)
        {
            messag.text = text;
        }
    }
}
