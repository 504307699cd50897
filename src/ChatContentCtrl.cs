/*
 * Drives a chat panel: it turns button, dropdown, toggle and text-field events into calls on the
 * shared chat robot driver or into global messages, and appends status lines and replies received
 * as global messages to the response text. Widget listeners are attached once in Start, while
 * global message handlers are registered in OnEnable and removed in OnDisable, so the panel reacts
 * to messages only while enabled. OnEnable also refills the speaker list, restores the input mode
 * held in curKeyPad, selects the speaker matching the scene avatar's name and reloads the latest
 * system content. Input is keypad, manual recording or automatic audio, chosen through the change
 * button and the free chat toggle.
 */
using Content;
using Content.ChatRobotCtrl;
using Content.MicroPhone;
using Content.Scritps;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MILAREL.UI;

public class ChatContentCtrl : MonoBehaviour
{
    /// <summary>
    /// Remembered input mode: true is keypad, false is manual recording. Free chat leaves it
    /// untouched, so turning free chat off can restore the earlier mode.
    /// </summary>
    public bool curKeyPad = true;
    public TMP_Text response;
    public TMP_InputField input;
    public GameObject send;
    public GameObject rePlay;
    public TMP_Dropdown SpeakersTMPDropdown;
    public GameObject audioRecord; //手动录音
    public GameObject changeInputBtn;
    public TMP_Dropdown microPhones;
    public Image changeToAudio;
    public Image changeToText;
    public Toggle freeChat;
    public GameObject stopGenerateBtn;
    private void Start()
    {
        UGUIEventListener.Get(send).onClick = OnSendBtn;
        UGUIEventListener.Get(rePlay).onClick = OnReplay;
        UGUIEventListener.Get(audioRecord).onPress = OnaudioRecord;
        UGUIEventListener.Get(changeInputBtn).onClick = OnchangeInputBtn;
        UGUIEventListener.Get(stopGenerateBtn).onClick = OnstopGenerateBtn;

        SpeakersTMPDropdown.onValueChanged.AddListener(OnDropValueChanged);
        freeChat.onValueChanged.AddListener(OnFreeChat);
        // Set without notify so start-up does not run OnFreeChat and push an input type to the
        // driver.
        freeChat.SetIsOnWithoutNotify(false);

        // Shown by OnSendTextToChatGPT once a message goes out, hidden again by
        // OnEnterWaitInputOrListen or by pressing it.
        stopGenerateBtn.SetActive(false);

        input.onSubmit.AddListener(OnonSubmit);
        // Runs only in Start, so the microphone list reflects the devices present when the panel
        // first starts.
        AddMicros();

    }
    private void OnEnable()
    {
        GlobalInteraction.Register(GlobalInteractionMessageId.TransSpeackToText, OnTransSpeackToText);

        //聆听中
        GlobalInteraction.Register(GlobalInteractionMessageId.ListenedSomeOneSpeak, OnListenSomeOneSpeak);

        //播放音频
        GlobalInteraction.Register(GlobalInteractionMessageId.PlayAudioClipText, OnPlayAudioClipText);

        //发送文本
        GlobalInteraction.Register(GlobalInteractionMessageId.InputSmallText, OnInputSmallText);
        GlobalInteraction.Register(GlobalInteractionMessageId.InputBigText, OnInputBigText);

        GlobalInteraction.Register(GlobalInteractionMessageId.SendTextToChatGPT, OnSendTextToChatGPT);

        GlobalInteraction.Register(GlobalInteractionMessageId.EnterWaitInputOrListen, OnEnterWaitInputOrListen);

        GlobalInteraction.Register(GlobalInteractionMessageId.UpdateChatContentFile, OnUpdateChatContentFile);
        GlobalInteraction.Register(GlobalInteractionMessageId.StartRecieveTextFromChatGPT, OnStartRecieveTextToChatGPT);

        GlobalInteraction.Register(GlobalInteractionMessageId.SpeakToTextFailed, OnSpeakToTextFailed);

        // Must come before SetAvatarName, which selects by index into the same speaker list this
        // rebuilds.
        ResetSpeakersDropDwon();
        rePlay.SetActive(false);
        ChangeToKeyPad(curKeyPad);
        SetAvatarName(Content.Scritps.HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject().name);

        // Replaces the whole response text, so status lines appended before the panel was disabled
        // are swapped for the stored content.
        LoadCurrentChatContent();
    }
    private void OnDisable()
    {
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.TransSpeackToText, OnTransSpeackToText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.ListenedSomeOneSpeak, OnListenSomeOneSpeak);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.SendTextToChatGPT, OnSendTextToChatGPT);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.EnterWaitInputOrListen, OnEnterWaitInputOrListen);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.PlayAudioClipText,OnPlayAudioClipText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.InputSmallText,OnInputSmallText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.InputBigText, OnInputBigText);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.UpdateChatContentFile, OnUpdateChatContentFile);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.StartRecieveTextFromChatGPT, OnStartRecieveTextToChatGPT);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.SpeakToTextFailed, OnSpeakToTextFailed);
    }

    private void OnstopGenerateBtn(GameObject obj)
    {
        stopGenerateBtn.SetActive(false);
        EnvInstanceCtrl.Instance._chatRobotDriverIns.StopGenerateChat();
    }
    private void LoadCurrentChatContent()
    {
        string str = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetLeatestSystemContent();
        response.text = str;
    }

    private object OnUpdateChatContentFile(object arg)
    {
        LoadCurrentChatContent();
        return null;
    }

    private object OnSpeakToTextFailed(object arg)
    {
        response.text += "\n<color=#FF0000>识别试音失败...\n</color>";
        return null;
    }

    private object OnListenSomeOneSpeak(object arg)
    {
        response.text += "\n<color=#98EAFF>讲话中...</color>\n";
        return null;
    }

    private object OnTransSpeackToText(object arg)
    {
        response.text += "<color=#98EAFF>语音转译中...</color>\n";
        return null;
    }

    private object OnStartRecieveTextToChatGPT(object arg)
    {
        // The argument must be a boxed bool or the cast throws; when true the notice replaces the
        // response text instead of being appended.
        bool isNull =(bool)arg;

        if (isNull )
        {
            response.text = "\n<color=#FF0000>经费有限，Azure文字转语音体验已结束，可以配置自己的Azure或者请使用Moegoe本地转换器，可以参考作者的配置视频...\n</color>";
        }
        else
        {
            response.text += "\n<color=#98EAFF>文字转音频...\n</color>";
        }
        return null;
    }

    private void OnModelLoadListener(bool arg0, string error)
    {
        if(arg0 == true)
            ResetSpeakersDropDwon();
    }

    private void OnFreeChat(bool arg0)
    {
        if(arg0 == true)
        {
            // Auto-audio hides both manual input paths and the mode button, so the mode cannot be
            // switched while free chat is on.
            ChangeToAutoAudio();
            EnvInstanceCtrl.Instance._chatRobotDriverIns.SetInputType(ChatInputType.AutoAudio);
        }
        else
        {
            changeInputBtn.gameObject.SetActive(true);
            // Brings back whichever of keypad or manual recording was active before free chat, and
            // tells the driver the matching input type.
            ChangeToKeyPad(curKeyPad);
            EnvInstanceCtrl.Instance._chatRobotDriverIns.SetInputType(curKeyPad == true ? ChatInputType.KeyPad : ChatInputType.ManualAudio);
        }
    }

    /// <summary>
    /// Only the keypad/recording split is set here; the two icons are opposite, so in keypad mode
    /// the change button shows the switch-to-audio icon.
    /// </summary>
    private void ChangeToKeyPad(bool b)
    {
        curKeyPad = b;
        input.gameObject.SetActive(curKeyPad);
        send.SetActive(curKeyPad);
        audioRecord.SetActive(!curKeyPad);

        microPhones.gameObject.SetActive(!curKeyPad);
        changeToAudio.enabled = curKeyPad;
        changeToText.enabled = !curKeyPad;
    }

    private void ChangeToAutoAudio()
    {
        input.gameObject.SetActive(false);
        send.SetActive(false);
        audioRecord.SetActive(false);
        microPhones.gameObject.SetActive(true);

        changeInputBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// A null speaker list leaves the existing options in place. For a list of ["a", "b"] the
    /// dropdown gets options a and b with a shown, but index 0 is set without notify, so the
    /// driver's speaker is not changed here.
    /// </summary>
    private void ResetSpeakersDropDwon()
    {
        List<string> speakders = TTSCtrl.GetSpeakders();
        if (speakders == null)
            return;

        List<TMP_Dropdown.OptionData> temp = new(speakders.Count);
        for (int i = 0; i < speakders.Count; i++)
        {
            temp.Add(new TMP_Dropdown.OptionData { text = speakders[i] });
        }
        SpeakersTMPDropdown.ClearOptions();
        SpeakersTMPDropdown.options.AddRange(temp);
        SpeakersTMPDropdown.SetValueWithoutNotify(0);
    }

    private void OnDropValueChanged(int arg0)
    {
        // The dropdown index is passed straight on as the speaker index, which holds because
        // options are built in the order GetSpeakders returns.
        EnvInstanceCtrl.Instance._chatRobotDriverIns.SetSpeaker(arg0);
    }

    #region 按钮点击
    private void OnSendBtn(GameObject obj)
    {
        // Sends the input text even when empty, unlike the Enter path in OnonSubmit.
        GlobalInteraction.Invoke(GlobalInteractionMessageId.ChatKeypadInputText, input.text);
    }

    private void OnReplay(GameObject obj)
    {
    }

    /// <summary>
    /// onPress reports true on press and false on release: press starts recording on the selected
    /// microphone index, release stops it and forwards the recognised text only when recognition
    /// succeeded.
    /// </summary>
    private void OnaudioRecord(GameObject arg1, bool arg2)
    {
        if (arg2)
        {
            ManualMicroPhoneCtrl.Instance.StartRecord(microPhones.value);
        }
        else
        {
            response.text += TextManager.GetText("<color=#98EAFF>语音转译中...</color>\n");
            ManualMicroPhoneCtrl.Instance.EndRecord((string text, bool success) =>
            {
                if (success)
                {
                    GlobalInteraction.Invoke(GlobalInteractionMessageId.ChatManualAudioInputText, text);
                }
                return;
            });

        }
    }


    private void AddMicros()
    {
        // Options follow the order of Microphone.devices, so a dropdown index is also a device
        // index.
        microPhones.options.Clear();
        foreach (var item in Microphone.devices)
        {
            microPhones.options.Add(new TMP_Dropdown.OptionData() { text = item });
        }
        microPhones.onValueChanged.AddListener(OnmicroPhones);

        // Defaults to the first device only when no name is stored yet; the dropdown selection
        // itself is not moved to match.
        if (string.IsNullOrEmpty(AudioSpeakConfig.microPhoneName))
        {
            if (Microphone.devices.Length > 0)
                AudioSpeakConfig.microPhoneName = Microphone.devices[0];
        }
    }

    private void OnmicroPhones(int arg0)
    {
        // With no devices there is no option to index, so nothing is changed or sent.
        if (microPhones.options.Count == 0)
            return;
        AudioSpeakConfig.microPhoneName = microPhones.options[arg0].text;
        GlobalInteraction.Invoke(GlobalInteractionMessageId.ChangeMicroPhone, AudioSpeakConfig.microPhoneName);
    }

    private void OnchangeInputBtn(GameObject obj)
    {
        // Flips between keypad and manual recording; reachable only while free chat is off, since
        // free chat hides this button.
        ChangeToKeyPad(!curKeyPad);
        EnvInstanceCtrl.Instance._chatRobotDriverIns.SetInputType(curKeyPad == true ? ChatInputType.KeyPad : ChatInputType.ManualAudio);
    }
    #endregion

    /// <summary>
    /// Matches the avatar name exactly against the speaker list; with no match the current speaker
    /// stays. Assigning value also fires onValueChanged when the index differs, which reaches
    /// OnDropValueChanged too.
    /// </summary>
    public void SetAvatarName(string avatarName)
    {
        List<string> speakders = TTSCtrl.GetSpeakders();
        if (speakders == null)
            return;
        int index = speakders.IndexOf(avatarName);
        if (index >= 0)
        {
            SpeakersTMPDropdown.value = index;
            EnvInstanceCtrl.Instance._chatRobotDriverIns.SetSpeaker(index);
        }
    }

    private object OnPlayAudioClipText(object obj)
    {
        PlayAudioClipText playAudioClipText = obj as PlayAudioClipText;
        // Text is appended only once every audio file for the reply is ready; other play types add
        // nothing here.
        if (playAudioClipText.tokenPlayType == TokenPlayType.AllFileReady)
        {
            response.text += "<color=#FFF4C4>" + playAudioClipText.chatContent + "</color>";
        }
        return null;
    }

    private object OnInputBigText(object obj)
    {
        // Big text is logged in the response and replaces the input, while small text is only
        // appended to the input piece by piece.
        response.text += "\n" + obj.ToString() + "\n";
        input.text = obj.ToString();
        return null;
    }

    private object OnInputSmallText(object obj)
    {
        input.text += obj.ToString();
        return null;
    }

    private object OnSendTextToChatGPT(object obj)
    {
        // Entering the waiting state clears the input so the sent text cannot be resent by
        // accident.
        stopGenerateBtn.SetActive(true);
        input.text = "";
        response.text += "<color=#98EAFF>等待助手回复...</color>\n";
        return null;
    }

    private object OnEnterWaitInputOrListen(object arg)
    {
        stopGenerateBtn.SetActive(false);
        return null;
    }

    private void OnonSubmit(string arg0)
    {
        // Enter on an empty field sends nothing.
        if (!string.IsNullOrEmpty(input.text))
            GlobalInteraction.Invoke(GlobalInteractionMessageId.ChatKeypadInputText, input.text);
    }
}
