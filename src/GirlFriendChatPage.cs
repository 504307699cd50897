/*
 * Drives the chat screen: it binds buttons to panels and pages, moves the conversation held by
 * EnvInstanceCtrl's chat robot driver between saved chat files through ChatInsCtrl, and copies
 * sent and received text into the record panel. OnEnable loads the current chat content, registers
 * global message handlers and starts waiting for input. OnDisable stops the chat, saves the
 * conversation and unregisters the same handlers, so the two must stay paired. Creating or
 * selecting a chat file first saves the current content, then resets or restores the conversation
 * and shows its latest system content in the response text.
 */
using System;
using ChatGPTWrapper;
using Content;
using ChatRobotCtrl = Content.ChatRobotCtrl;
using Content.Scritps;
using Content.Scritps.Commond;
using Content.Scritps.Ctrl.ItemCtrl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRM;
using MILAREL.UI;

public class GirlFriendChatPage : MonoBehaviour
{
    public Toggle splitContentAudio;

    public GameObject setBtn;
    public GameObject licenseBtn;
    public GameObject gameBtn;
    public GameObject exitBtn;
    public GameObject openChatFileMenuBtn;

    public ChatFileMonoCtrl ChatFileMonoCtrl;
    public NewChatPromptSetCtrl _NewChatPromptSetCtrl;
    public GameObject fixedPromptBtn;
    public ChatRecordContentCtrl _ChatRecordContent;
    public GameObject openChatRecord;
    public GameObject avatarChangeBtn;
    public GameObject avatarChangeObj;
    public ChatContentCtrl chatContentCtrl;

    private void Start()
    {
        UGUIEventListener.Get(licenseBtn).onClick = OnlicenseBtn;
        UGUIEventListener.Get(exitBtn).onClick = OnexitGame;
        UGUIEventListener.Get(avatarChangeBtn).onClick = OnavatarChangeBtn;
        UGUIEventListener.Get(setBtn).onClick = OnSet;
        UGUIEventListener.Get(openChatFileMenuBtn).onClick = OnopenChatFileMenuBtn;
        ChatFileMonoCtrl.SetSelectCallBack(OnSelectChatFile, OnCloseSelectChatFile, OnNewChat, OnChangeFileName);

        _NewChatPromptSetCtrl.newPromptEvent = OnnewPromptEvent;
        UGUIEventListener.Get(fixedPromptBtn).onClick = OnfixedPromptBtn;
        UGUIEventListener.Get(openChatRecord).onClick = OnopenChatRecord;
        splitContentAudio.onValueChanged.AddListener(OnSplitValueChanged);
        // Set after the listener is attached, so turning the toggle from off to on fires
        // OnSplitValueChanged; a toggle that is already on fires nothing and the static flag keeps
        // its earlier value.
        splitContentAudio.isOn = true;
    }

    private void OnexitGame(GameObject obj)
    {
        UIPageCtrl.Instance.HidePage(nameof(GirlFriendChatPage));
        UIPageCtrl.Instance.ShowPage(nameof(MenuPage));
    }

    /// <summary>
    /// Shows the license of the current avatar. Built-in resources show a VRM license only when the
    /// loaded object carries VRMMeta. Otherwise the lower-cased extension of fullResUrl picks the
    /// case: "Model.VRM" takes the VRM branch, "a.Pmx" the PMX branch, and anything else shows a
    /// tip.
    /// </summary>
    private void OnlicenseBtn(GameObject obj)
    {
        var cur = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl()
            .GetCtrl(ItemType.Avator);

        var resItem = cur.GetBindResItem();
        if (resItem.isInner)
        {
            var vrmMeta = cur.GetResObject().GetComponent<VRMMeta>();
            if (vrmMeta != null)
            {
                UIPageCtrl.Instance.ShowVRMLicensePage(vrmMeta);
            }
        }
        else
        {
            if (resItem.fullResUrl.ToLower().EndsWith(".vrm"))
            {
                var vrmMeta = cur.GetResObject().GetComponent<VRMMeta>();
                UIPageCtrl.Instance.ShowVRMLicensePage(vrmMeta);
            }
            else if (resItem.fullResUrl.ToLower().EndsWith(".pmx"))
            {
                UIPageCtrl.Instance.ShowPMXLicensePage(resItem.fullResUrl, true);
            }
            else
            {
                UIPageCtrl.Instance.ShowTips("No License");
            }
        }
    }

    private void OnavatarChangeBtn(GameObject obj)
    {
        avatarChangeObj.SetActive(true);
    }

    private void OnSet(GameObject obj)
    {
        UIPageCtrl.Instance.OpenSetting(nameof(ChatGPTVITS));
    }

    /// <summary>
    /// The record panel is refilled from the conversation's full message list each time it is
    /// opened.
    /// </summary>
    private void OnopenChatRecord(GameObject obj)
    {
        _ChatRecordContent.gameObject.SetActive(true);
        var chatMessages = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetChatMessage();
        _ChatRecordContent.LoadChatRecords(chatMessages);
    }

    private void OnfixedPromptBtn(GameObject obj)
    {
        _NewChatPromptSetCtrl.gameObject.SetActive(true);
    }

    /// <summary>
    /// Restarts the conversation with the given text as its prompt and shows that prompt in the
    /// response area.
    /// </summary>
    private void OnnewPromptEvent(string prompt)
    {
        EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.ResetChat(prompt);
        chatContentCtrl.response.text = prompt;
    }

    private void OnChangeFileName(string arg1, string arg2)
    {
        ChatInsCtrl.instance.MoveChatFileName(arg1, arg2);
    }

    /// <summary>
    /// Saves the current conversation before NewChat switches the file and resets it; saving
    /// afterwards would store the reset conversation instead.
    /// </summary>
    private void OnNewChat()
    {
        ChatFileMonoCtrl.gameObject.SetActive(false);
        openChatFileMenuBtn.SetActive(true);

        ChatInsCtrl.instance.SaveCurChatPath(EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation
            .GetCurrentChatContent());
        NewChat();
    }

    /// <summary>
    /// Creates a new chat file, clears the conversation with an empty prompt, and shows whatever
    /// system content the reset leaves as the latest.
    /// </summary>
    private void NewChat()
    {
        ChatInsCtrl.instance.NewChatFile();

        EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.ResetChat("");
        var leatestSystemContent = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation
            .GetLeatestSystemContent();

        chatContentCtrl.response.text = leatestSystemContent;
    }

    private void OnCloseSelectChatFile()
    {
        ChatFileMonoCtrl.gameObject.SetActive(false);
        openChatFileMenuBtn.SetActive(true);
    }

    //保存当前
    //选择新的
    public void OnSelectChatFile(string chatFile)
    {
        ChatFileMonoCtrl.gameObject.SetActive(false);
        openChatFileMenuBtn.SetActive(true);
        ChatInsCtrl.instance.SaveCurChatPath(EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation
            .GetCurrentChatContent());
        SelectChat(chatFile);
        // The record panel is reloaded only while it is visible; a hidden panel is refilled by
        // OnopenChatRecord when it is next opened.
        if (_ChatRecordContent.gameObject.activeInHierarchy)
        {
            var chatMessages = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetChatMessage();
            _ChatRecordContent.LoadChatRecords(chatMessages);
        }
    }

    /// <summary>
    /// ChangeChatFile switches the current file and returns its stored content, and the
    /// conversation is restored from that content.
    /// </summary>
    private void SelectChat(string chatFile)
    {
        var curChatContent = ChatInsCtrl.instance.ChangeChatFile(chatFile);
        EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.RestoreChat(curChatContent);

        var leatestSystemContent = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation
            .GetLeatestSystemContent();
        chatContentCtrl.response.text = leatestSystemContent;
    }

    /// <summary>
    /// Opens the file menu with the current file highlighted and hides the open button until the
    /// menu is closed or a file is chosen.
    /// </summary>
    private void OnopenChatFileMenuBtn(GameObject obj)
    {
        ChatFileMonoCtrl.gameObject.SetActive(true);
        ChatFileMonoCtrl.ShowSelect(ChatInsCtrl.instance.GetCurrentChatFile());
        openChatFileMenuBtn.SetActive(false);
    }

    private void OnSplitValueChanged(bool arg0)
    {
        TTSProcessCommond.SplitText2AudioContent = arg0;
    }

    /// <summary>
    /// LoadCurrentChatContent runs before the record panel is hidden, so a panel left visible is
    /// refreshed and then hidden. Every handler registered here is removed in OnDisable.
    /// </summary>
    private async void OnEnable()
    {
        LoadCurrentChatContent();
        ChatFileMonoCtrl.gameObject.SetActive(false);
        _NewChatPromptSetCtrl.gameObject.SetActive(false);
        _ChatRecordContent.gameObject.SetActive(false);
        GlobalInteraction.Register(GlobalInteractionMessageId.SendTextToChatGPT, OnSendTextToChatGPT);

        GlobalInteraction.Register(GlobalInteractionMessageId.EndReceiveTextFromChatGPT, OnReceiveTextToChatGPT);
        ItemPreviewCtrl.itemSelect += OnItemSelect;

        // The input mode follows the keypad flag of the content control: keypad when it is set,
        // audio otherwise.
        EnvInstanceCtrl.Instance._chatRobotDriverIns.SetInputType(chatContentCtrl.curKeyPad
            ? ChatRobotCtrl.ChatInputType.KeyPad
            : ChatRobotCtrl.ChatInputType.Audio);

        EnvInstanceCtrl.Instance._chatRobotDriverIns.StartWaitInput();
    }

    /// <summary>
    /// A null or empty saved content starts a fresh chat with an empty prompt; any other content is
    /// restored as it is.
    /// </summary>
    private void LoadCurrentChatContent()
    {
        var curChatContent = ChatInsCtrl.instance.GetCurrentChatContent();
        if (string.IsNullOrEmpty(curChatContent))
        {
            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.ResetChat("");
        }
        else
        {
            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.RestoreChat(curChatContent);
        }

        var leatestSystemContent = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation
            .GetLeatestSystemContent();
        chatContentCtrl.response.text = leatestSystemContent;

        if (_ChatRecordContent.gameObject.activeInHierarchy)
        {
            var chatMessages = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetChatMessage();
            _ChatRecordContent.LoadChatRecords(chatMessages);
        }
    }

    /// <summary>
    /// Only avatar selections replace the first avatar entry of the current app, but project data
    /// is saved for every item type. avatarDatas must hold at least one entry.
    /// </summary>
    private void OnItemSelect(ResItem arg1, ItemType arg2)
    {
        if (arg2 == ItemType.Avator)
        {
            DictDataManager.Instance.GetCurApp().avatarDatas[0].avatar = arg1;
        }

        DictDataManager.Instance.SaveAppProjectData();
    }

    /// <summary>
    /// Expects a ReceiveTextFromChatGPT payload and appends its content as an AI message only while
    /// the record panel is visible.
    /// </summary>
    private object OnReceiveTextToChatGPT(object obj)
    {
        var receiveText = obj as ChatRobotCtrl.ReceiveTextFromChatGPT;
        if (_ChatRecordContent.gameObject.activeInHierarchy)
        {
            _ChatRecordContent.AddAIMessage(receiveText.content);
        }

        return null;
    }

    /// <summary>
    /// Appends the payload's ToString text as a user message.
    /// </summary>
    private object OnSendTextToChatGPT(object obj)
    {
        _ChatRecordContent.AddUserMessage(obj.ToString());
        return null;
    }

    /// <summary>
    /// Stops the chat before reading and saving its content, then removes every handler that
    /// OnEnable added.
    /// </summary>
    private void OnDisable()
    {
        EnvInstanceCtrl.Instance._chatRobotDriverIns.StopChat();
        var curChatContent = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation
            .GetCurrentChatContent();

        ChatInsCtrl.instance.SaveCurChatPath(curChatContent);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.SendTextToChatGPT, OnSendTextToChatGPT);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.EndReceiveTextFromChatGPT, OnReceiveTextToChatGPT);
        ItemPreviewCtrl.itemSelect -= OnItemSelect;
    }

    /// <summary>
    /// Checked each frame, so the fixed prompt button is shown exactly while the conversation
    /// reports that its current prompt can be fixed.
    /// </summary>
    private void Update()
    {
        if (EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.CanFixedCurrentPrompt())
        {
            fixedPromptBtn.SetActive(true);
        }
        else
        {
            fixedPromptBtn.SetActive(false);
        }
    }
}
