// Stand-in for TextMeshPro: TMP_InputField; setting text raises onValueChanged, and the console submits it through onEndEdit and onSubmit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only the value is kept here, with no character limit, content validation, caret or
    /// placeholder, all of which TextMeshPro's input field has; its events fire only when code sets
    /// text.
    /// </summary>
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected TMP_Text m_TextComponent;

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        [SerializeField]
        private SubmitEvent m_OnSubmit = new SubmitEvent();

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        protected string m_Text = string.Empty;

        public TMP_Text textComponent
        {
            get { return m_TextComponent = UIFill.Own(this, m_TextComponent, "Text"); }
            set { m_TextComponent = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        protected virtual void Awake()
        {
            m_TextComponent = UIFill.Own(this, m_TextComponent, "Text");
            UpdateLabel();
        }

        protected void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value)
                return;
            m_Text = value;
            UpdateLabel();
            if (sendCallback)
                m_OnValueChanged.Invoke(m_Text);
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
        }
    }
}
