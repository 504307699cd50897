/*
 * Shows one chat name in a list row and lets it be renamed in place. Clicking the row reports the
 * row through OnClick; the edit button swaps the label for an input field, and save or Enter
 * checks the new name with ChatLocalDataCtrl before reporting old and new names through
 * OnSaveClick. Init sets the name and puts the row in normal mode.
 */
using Content.Scritps;
using System;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class ChatFileItem : MonoBehaviour
{
    public GameObject select;
    public TMP_Text Text;
    public GameObject editorBtn;
    public GameObject calcleEditorBtn;
    public GameObject saveBtn;
    public TMP_InputField InputField;

    /// <summary>
    /// Committed name; InputField holds the draft and is reset to this on cancel.
    /// </summary>
    public string chatName { get; set; }
    public Action<ChatFileItem> OnClick;
    /// <summary>
    /// Called with the old name first, then the new one.
    /// </summary>
    public Action<string, string> OnSaveClick;

    void Awake()
    {
        UIScroolRectItemIns.Get(gameObject).onClick = OnClickCall;
        UGUIEventListener.Get(editorBtn).onClick = OneditorBtn;
        UGUIEventListener.Get(saveBtn).onClick = OnsaveBtn;
        UGUIEventListener.Get(calcleEditorBtn).onClick = OncalcleEditorBtn;

        InputField.onSubmit.AddListener(OnonSubmit);
    }

    private void OnonSubmit(string arg0)
    {
        // Enter on an empty field does nothing; otherwise it saves as the save button does.
        if(!string.IsNullOrEmpty(InputField.text))
            OnsaveBtn(null);
    }

    public void SetNormalMode()
    {
        InputField.gameObject.SetActive(false);
        Text.gameObject.SetActive(true);

        editorBtn.SetActive(true);
        calcleEditorBtn.SetActive(false);
        saveBtn.SetActive(false);
    }

    private void OncalcleEditorBtn(GameObject obj)
    {
        InputField.text = chatName;
        SetNormalMode();
    }
    private void OneditorBtn(GameObject obj)
    {
        InputField.gameObject.SetActive(true);
        Text.gameObject.SetActive(false);

        editorBtn.SetActive(false);
        calcleEditorBtn.SetActive(true);
        saveBtn.SetActive(true);
    }

    private void OnsaveBtn(GameObject obj)
    {
        // Returns to normal mode first, so even a rejected name closes the editor.
        SetNormalMode();
        // An unchanged or empty name is not a rename; the unchanged one skips the duplicate check,
        // which would otherwise match this chat itself.
        if (InputField.text.Equals(chatName) || string.IsNullOrEmpty(InputField.text))
            return;
        // A name already used by another chat shows a tip and keeps the old name.
        if(ChatLocalDataCtrl.ContainChat(InputField.text))
        {
            UIPageCtrl.Instance.ShowTips("不允许同名文件");
            return;
        }
        // Invoked before chatName changes so the listener still receives the old name.
        OnSaveClick?.Invoke(chatName, InputField.text);
        chatName = InputField.text;
        Text.text = chatName;
    }

    private void OnClickCall(GameObject obj)
    {
        OnClick?.Invoke(this);
    }

    public void Init(string cName)
    {
        chatName = cName;
        InputField.text = chatName;
        Text.text = cName;
        select.SetActive(false);
        SetNormalMode();
    }
}
