/*
 * A dialog for setting a new chat's prompt: it opens filled with the first conversation message
 * and, on confirm, passes the text to newPromptEvent and closes.
 */
using System;
using Content.Scritps;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class NewChatPromptSetCtrl :MonoBehaviour
{
    public TMP_InputField TMPInputField;
    public GameObject go;
    public GameObject close;

    public Action<string> newPromptEvent;

    // Start is called before the first frame update
    void Start()
    {
        UGUIEventListener.Get(go).onClick = OnSure;
        UGUIEventListener.Get(close).onClick = OnClose;
    }

    private void OnClose(GameObject obj)
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        var gptConversationChatMessage = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetChatMessage();;
        // Assumes the conversation holds at least one message and takes the first one as the
        // current prompt.
        TMPInputField.text = gptConversationChatMessage[0].content;
    }

    /// <summary>
    /// Accepts 3 to 2000 characters and shows a tip otherwise. Once the conversation has more than
    /// one message, confirm does nothing and the dialog stays open.
    /// </summary>
    private void OnSure(GameObject obj)
    {
        if (TMPInputField.text.Length > 2000)
        {
            UIPageCtrl.Instance.ShowTips("kindding me?");
            return;
        }

        if (TMPInputField.text.Length < 3)
        {
            UIPageCtrl.Instance.ShowTips("are you sure?");
            return;
        }

        if (EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetChatMessage().Count > 1)
        {
            return;
        }
        gameObject.SetActive(false);
        newPromptEvent?.Invoke(TMPInputField.text);
    }
}
