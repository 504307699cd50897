/*
 * Status line for the chat. While enabled it listens for eight GlobalInteraction messages about
 * speech capture, speech-to-text, sending text and receiving replies, and writes each one into
 * chatContent. Status messages replace the whole text, while streamed pieces and the waiting
 * notice are appended, so a reply builds up after the last status. OnDisable unregisters the same
 * eight handlers so a disabled object gets no updates.
 */
using Content.ChatRobotCtrl;
using TMPro;
using UnityEngine;

public class SimpleChatContent : MonoBehaviour
{
    public TMP_Text chatContent;

    private void OnEnable()
    {
        GlobalInteraction.Register(GlobalInteractionMessageId.TransSpeackToText, OnTransSpeackToText);
        GlobalInteraction.Register(GlobalInteractionMessageId.ListenedSomeOneSpeak, OnListenSomeOneSpeak);
        GlobalInteraction.Register(GlobalInteractionMessageId.PlayAudioClipText, OnPlayAudioClipText);
        GlobalInteraction.Register(GlobalInteractionMessageId.InputSmallText, OnInputSmallText);
        GlobalInteraction.Register(GlobalInteractionMessageId.InputBigText, OnInputBigText);
        GlobalInteraction.Register(GlobalInteractionMessageId.SendTextToChatGPT, OnSendTextToChatGPT);
        GlobalInteraction.Register(GlobalInteractionMessageId.StartRecieveTextFromChatGPT, OnStartRecieveTextToChatGPT);
        GlobalInteraction.Register(GlobalInteractionMessageId.SpeakToTextFailed, OnSpeakToTextFailed);
    }

    private void OnDisable()
    {
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.TransSpeackToText, OnTransSpeackToText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.ListenedSomeOneSpeak, OnListenSomeOneSpeak);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.SendTextToChatGPT, OnSendTextToChatGPT);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.PlayAudioClipText, OnPlayAudioClipText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.InputSmallText, OnInputSmallText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.InputBigText, OnInputBigText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.StartRecieveTextFromChatGPT, OnStartRecieveTextToChatGPT);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.SpeakToTextFailed, OnSpeakToTextFailed);
    }

    private object OnSpeakToTextFailed(object arg)
    {
        // Red colour tags mark this as an error line.
        chatContent.text = "\n<color=#FF0000>识别试音失败...\n</color>";
        return null;
    }

    private object OnStartRecieveTextToChatGPT(object arg)
    {
        // The argument must be a boxed bool, or this unboxing cast throws; true shows a red error
        // notice, false a blue status line.
        bool isError = (bool)arg;
        if (isError)
        {
            chatContent.text = "\n<color=#FF0000>经费有限，Azure文字转语音体验已结束，可以配置自己的Azure或者请使用Moegoe本地转换器，可以参考作者的配置视频...\n</color>";
        }
        else
        {
            chatContent.text = "\n<color=#98EAFF>文字转音频...\n</color>";
        }
        return null;
    }

    private object OnListenSomeOneSpeak(object arg)
    {
        chatContent.text = $"\n<color=#98EAFF>讲话中...</color>\n";
        return null;
    }

    private object OnTransSpeackToText(object arg)
    {
        chatContent.text = $"\n<color=#98EAFF>语音转译中...</color>\n";
        return null;
    }

    private object OnInputBigText( object obj)
    {
        // A whole text replaces what was shown, unlike InputSmallText, which appends a fragment.
        chatContent.text = obj.ToString();
        return null;
    }

    private object OnInputSmallText(object obj)
    {
        // Each fragment is appended with no separator.
        chatContent.text += $"{obj}";
        return null;
    }

    private object OnPlayAudioClipText(object obj)
    {
            PlayAudioClipText playAudioClipText = obj as PlayAudioClipText;

            // Only voice-type tokens are appended; other play types leave the text unchanged.
            if (playAudioClipText.tokenPlayType == TokenPlayType.Voice)
            {
                chatContent.text += $"{playAudioClipText.chatContent}";
            }


        return null;
    }

    private object OnSendTextToChatGPT(object obj)
    {
        // Appended rather than assigned, so the text already shown stays above the waiting line.
        chatContent.text += "\n<color=#98EAFF>等待助手回复...</color>\n";

        return null;
    }
}
