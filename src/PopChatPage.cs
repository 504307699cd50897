/*
 * Chat popup that lets the user replace the conversation's prompt. The fixed-prompt button opens
 * the prompt setter, and the setter's callback resets the shared conversation with the new prompt
 * and shows it in the response text. The button is shown or hidden every frame from
 * CanFixedCurrentPrompt.
 */
using Content.Scritps;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class PopChatPage : MonoBehaviour
{
    public NewChatPromptSetCtrl _NewChatPromptSetCtrl;
    public GameObject fixedPromptBtn;
    public ChatContentCtrl chatContentCtrl;
    
    void Start()
    {
        // Plain assignment replaces any callback set on the prompt setter before.
        _NewChatPromptSetCtrl.newPromptEvent = OnnewPromptEvent;

        UGUIEventListener.Get(fixedPromptBtn).onClick = OnfixedPromptBtn;
    }

    private void OnfixedPromptBtn(GameObject obj)
    {
        _NewChatPromptSetCtrl.gameObject.SetActive(true);
    }

    private void OnnewPromptEvent(string prompt)
    {
        EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.ResetChat(prompt);
        chatContentCtrl.response.text = prompt;
    }

    private async void OnEnable()
    {
        _NewChatPromptSetCtrl.gameObject.SetActive(false);
    }

    private void Update()
    {
        if(EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.CanFixedCurrentPrompt())
        {
            fixedPromptBtn.SetActive(true);
        }
        else
        {
            fixedPromptBtn.SetActive(false);
        }
    }

}
