/*
 * Runs the desktop-companion page. On wake it creates the window controller and picks the default
 * microphone. A right mouse release opens a radial menu whose items are dispatched by GameObject
 * name, and the avatar can be dragged by its upper-chest collider. OnEnable and OnDisable work as
 * a pair: enabling registers the global message handlers, takes the camera out of free mode, makes
 * the window transparent, puts the chat driver into auto-audio input and restores or resets the
 * conversation; disabling saves the conversation and undoes the registrations and the camera
 * change. Idle and "someone is speaking" messages trigger a spoken tip or a chat bubble above the
 * avatar's head.
 */
using System;
using Content.ChatRobotCtrl;
using Content.Scritps;
using Content.Scritps.Commond;
using Content.Scritps.Ctrl.ItemCtrl;
using Kirurobo;
using UniGLTF;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Content.Scritps
{
public class AIDesktopGirlPage : MonoBehaviour
{
    public AICircleMenu menuObj;
    public UniWindowController uniWindowController;
    /// <summary>
    /// Tracks which of the two input modes the menu switch shows. Chat_Live_Switch flips it only
    /// after the driver agrees that a switch is possible, and OnEnable sets it back to true.
    /// </summary>
    private bool                   isChatMode = true;
    public  Texture2D              cursorTexture;
    /// <summary>
    /// Hotspot of the custom cursor in texture pixels, used while the pointer is over the avatar's
    /// drag handle.
    /// </summary>
    private Vector2                cursorPos = new Vector2(64, 64);
    /// <summary>
    /// Phrases spoken at random when the chat driver reports a long wait for input; every entry is
    /// equally likely, so any entry added here becomes a candidate.
    /// </summary>
    public static string[] idleTips = new[] { "お元気ですか？", "最近何してたの？", "ちょっと話したいことがあるんだけど。", "近況報告して。", "昔話でもしようか。 ", "時間がかかっても", "ごめん、長い間連絡しなくて。", "いつか飲みに行こうよ。。", "何か困ってることはない？", "今度会う時の約束しよう。", "暇な時、連絡くれる？" };
    private void Awake()
    {
        // Created in Awake, which Unity runs before this component's OnEnable and Start.
        uniWindowController = Util.InstanceGameObject("common/UniWindowController").GetComponent<UniWindowController>();
        // When no microphone is present, the configured name is left unchanged; otherwise the
        // first listed device is used.
        if (Microphone.devices.Length != 0)
            {
                Content.MicroPhone.AudioSpeakConfig.microPhoneName = Microphone.devices[0];
            }
    }

    private void Start()
    {
        // Subscribed once in Start rather than in OnEnable, so the handler stays attached across
        // disable and enable cycles without being added twice.
        menuObj.OnClick += OnMenuClick;
        
    }

    private void OnMenuClick(AICircleItem obj)
    {
        // Items are matched by their GameObject name, so renaming an item in the scene makes it do
        // nothing, and unmatched names fall through with no action. Every case except the mode
        // switch hides the menu before acting.
        switch (obj.name)
        {
            case "ImportVRoid":
                menuObj.gameObject.SetActive(false);
                VRoidHubRoutes.ShowCharacterModels();
                break;
            case "ImportAvatar":
                menuObj.gameObject.SetActive(false);
                DictDataManager.Instance.GetImportCtrl(ItemType.Avator).OnImportOpenFiled();
                break;
            case "Setting":
                menuObj.gameObject.SetActive(false);
                UIPageCtrl.Instance.OpenSetting("");
                break;
            case "Chat_Live_Switch":
                // The menu stays open here so the item's label and icon can be seen changing in
                // place.
                Chat_Live_Switch(obj);
                break;
            case "ResetAvatar":
                menuObj.gameObject.SetActive(false);
                ResetAvatar();
                break;
            case "OpenChatContent":
                menuObj.gameObject.SetActive(false);
                OpenChatContent();
                break;
            case "OpenChatRecord":
                menuObj.gameObject.SetActive(false);
                OpenChatRecord();
                break;
            case "OpenAIAssistantMainPage":
                menuObj.gameObject.SetActive(false);
                OpenAIAssistantMainPage();
                break;
                
        }
    }

    private void OpenAIAssistantMainPage()
    {
        UIPageCtrl.Instance.ShowPage("AIAssistantMainPage",false);
    }

    private void OpenChatRecord()
    {
        UIPageCtrl.Instance.ShowPage("ChatFileAndRecordPage", false); 
    }

    private void OpenChatContent()
    {
        ShowChatContent("");
    }

    private void ResetAvatar()
    {
        // Puts the avatar root back at its parent's origin with no rotation, undoing what
        // OnMoveCall applies, and then returns the camera to its home placement.
        VRMInstanceCtrl.Instance.AvatarRoot.transform.localPosition = Vector3.zero;
        VRMInstanceCtrl.Instance.AvatarRoot.transform.localRotation = Quaternion.identity;
        
        VRMInstanceCtrl.Instance.ResumeCameraToHomeInit();
       
        
    }

    private void Chat_Live_Switch(AICircleItem aiCircleItem)
    {
        // When the driver refuses the change, neither the flag nor the item's label and icon
        // change, so they stay in step with the driver's actual mode.
        if (!EnvInstanceCtrl.Instance._chatRobotDriverIns.CanSwitchMode())
        {
            return;
        }
        isChatMode = !isChatMode;
        AIChatLiveSwitch aiChatLiveSwitch = aiCircleItem.GetComponent<AIChatLiveSwitch>();
        // Chat mode uses automatic audio input and waits for user input; the other mode uses
        // listener audio and waits for a listener. The item's text and sprite are swapped to match
        // the new mode.
        if (isChatMode)
        {
            aiChatLiveSwitch.desc.text = "对话模式";
            aiChatLiveSwitch.icon.sprite = aiChatLiveSwitch.chat;
            EnvInstanceCtrl.Instance._chatRobotDriverIns.SetInputType(ChatInputType.AutoAudio);
            EnvInstanceCtrl.Instance._chatRobotDriverIns.StartWaitInput();
        }
        else
        {
            aiChatLiveSwitch.desc.text = "主播模式";
            aiChatLiveSwitch.icon.sprite = aiChatLiveSwitch.live;
            EnvInstanceCtrl.Instance._chatRobotDriverIns.SetInputType(ChatInputType.ListenerAudio);
            EnvInstanceCtrl.Instance._chatRobotDriverIns.StartWaitListener();
            
        }

    }


    private void OnEnable()
    {
        
        // Free camera mode stays off while this page is active and is turned back on in OnDisable;
        // the menu starts hidden until the next right-click.
        var cameraInterController= EnvInstanceCtrl.Instance.GetCamera().GetResObject().GetComponent<CameraInterController>();
        cameraInterController.freeMode = false;
        menuObj.gameObject.SetActive(false);

        // Wires the drag handle for the avatar already loaded; OnAvatarChange repeats this for
        // avatars loaded later.
        EnableDragMove();
        // Each registration here has a matching removal in OnDisable; adding one without the other
        // leaves a handler calling into a disabled page.
        GlobalInteraction.Register(GlobalInteractionMessageId.AvatarChange,OnAvatarChange);
        
        GlobalInteraction.Register(GlobalInteractionMessageId.TouchAvatarPart,OnTouchAvatarPart);
        GlobalInteraction.onimportOpenedProcess+= OnImportOpenedProcess;
        GlobalInteraction.Register(GlobalInteractionMessageId.LongTimeWaitInput,OnLongTimeWaitInput);
        GlobalInteraction.Register(GlobalInteractionMessageId.ListenedSomeOneSpeak,OnListenSomeOneSpeak);
        // Entering the page always resets input to chat mode, even when the page was last left in
        // listener mode; the mode flag and the menu's switch item follow.
        ShowWinTrans();
        isChatMode = true;
        var chatLiveSwitch = menuObj.GetComponentInChildren<AIChatLiveSwitch>(true);
        chatLiveSwitch.desc.text = "对话模式";
        chatLiveSwitch.icon.sprite = chatLiveSwitch.chat;
        EnvInstanceCtrl.Instance._chatRobotDriverIns.SetInputType(ChatInputType.AutoAudio);
        EnvInstanceCtrl.Instance._chatRobotDriverIns.StartWaitInput();
        // An empty stored chat starts a fresh conversation; otherwise the stored content is
        // restored. This pairs with the save done at the start of OnDisable.
        string curChat = ChatInsCtrl.instance.GetCurrentChatContent();
        if (string.IsNullOrEmpty(curChat))
        {
            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.ResetChat("");
        }
        else
        {
            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.RestoreChat(curChat);
        }
    }

    private void OnDisable()
    {
        // The conversation is read and saved before the handlers are removed, so the next OnEnable
        // can restore it.
        string nowChat = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetCurrentChatContent();
        ChatInsCtrl.instance.SaveCurChatPath(nowChat);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.TouchAvatarPart,OnTouchAvatarPart);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.AvatarChange,OnAvatarChange);
        GlobalInteraction.onimportOpenedProcess-= OnImportOpenedProcess;
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.LongTimeWaitInput,OnLongTimeWaitInput);
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.ListenedSomeOneSpeak,OnListenSomeOneSpeak);
        var cameraInterController= EnvInstanceCtrl.Instance.GetCamera().GetResObject().GetComponent<CameraInterController>();
        cameraInterController.freeMode = true;
    }

    private object OnListenSomeOneSpeak(object arg)
    {
        // The bubble is shown only when the debug setting for auto-popping chat content is on.
        if (DebugSetting.autoPopChatContent)
        {
            ShowChatContent("讲话中...");

        }
        return null;
    }

    private void OnImportOpenedProcess(ResItem arg1, ItemType arg2)
    {
        // Hands the imported item to the controller for its type. Only an avatar import is also
        // recorded as the first avatar entry of the current app; the project data is saved for
        // every type.
        VRMInstanceCtrl.Instance.GetItemCtrl(arg2).OnSelectItem(arg1);
        if (ItemType.Avator == arg2)
        {
            DictDataManager.Instance.GetCurApp().avatarDatas[0].avatar = arg1;
        }
        
        DictDataManager.Instance.SaveAppProjectData();
    }

    private object OnTouchAvatarPart(object obj)
    {
        return null;
    }

    private object OnAvatarChange(object obj)
    {
        EnableDragMove();
        return null;
    }

    private void EnableDragMove()
    {
        // Returns quietly when there is no scene avatar controller or no loaded avatar object.
        // Otherwise it adds a MoveHandler to the rig's upper-chest interaction object if one is
        // missing, points the handler's callbacks here and enables the collider so pointer events
        // reach it. The callbacks are assigned rather than added, so repeated calls don't stack
        // handlers.
        var ctrl=HomeInstanceCtrl.Instance.GetSceneAvatarCtrl()?.GetCtrl(ItemType.Avator);
        if (ctrl?.GetResObject()==null)
        {
            return;
        }
        var rigPart = ctrl.GetResObject().GetComponentInChildren<RigPart>();
        var moveH = Util.AddMissingComponent<MoveHandler>(rigPart.upperChestInteraction);
        moveH.OnMoveCall = OnMoveCall;
        moveH.OnPointerEnterExit = OnPointerEnterExit;
        rigPart.upperChestInteraction.GetComponent<Collider>().enabled = true;
        
    }

    private void OnPointerEnterExit(Transform arg1, PointerEventData eventData, bool arg2)
    {
        // arg2 is true when the pointer enters the handle, which shows the custom cursor; false
        // restores the system cursor.
        if (arg2)
        {
            Cursor.SetCursor(cursorTexture, cursorPos, CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    private void OnMoveCall(Transform touch, PointerEventData eventData)
    {
        var main = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject();
        // Nothing moves if no avatar object is loaded.
        if (main==null)
        {
            return;
        }

        Util.ResetTrans(main.transform);
        var avatarRoot = VRMInstanceCtrl.Instance.AvatarRoot;
        Camera mainCamera = Camera.main;
        // The pointer is unprojected at the touched part's screen depth, so the point lands at the
        // same camera distance. Its z is then forced to the part's world z, so a drag moves the
        // avatar only in x and y.
        Vector3  screenToWorldScreenPos = mainCamera.WorldToScreenPoint(touch.transform.position);
        Vector3 worldPosition= mainCamera.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, screenToWorldScreenPos.z));
        
        worldPosition.z = touch.position.z;
        // Subtracting the part's offset from the root keeps the grabbed part, not the root, under
        // the pointer. Example: root at (0,0,0), chest at (0,1.3,0), pointer maps to (0.5,1.5,0)
        // gives a new root at (0.5,0.2,0).
        Vector3 endPos = worldPosition-(touch.transform.position-avatarRoot.transform.position);
        avatarRoot.transform.position = endPos;
        // The direction toward the camera has its height removed and is renormalized. The double
        // cross product then projects it onto the plane perpendicular to the root's up vector, so
        // the avatar turns toward the camera without tilting. With up (0,1,0) and direction
        // (0,0,1), the result is (0,0,1).
        var forwardDir = mainCamera.transform.position-avatarRoot.transform.position;
        forwardDir.Normalize();
        forwardDir.y = 0.0f;
        forwardDir.Normalize();
        var faceDir = Vector3.Cross(Vector3.Cross(avatarRoot.transform.up, forwardDir), avatarRoot.transform.up);

        avatarRoot.transform.forward = faceDir;

    }

    private object OnLongTimeWaitInput(object obj)
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Length-1.
        // The chosen phrase is queued as a speech command tagged "chat_tips", using the driver's
        // id and speaker.
        var index = UnityEngine.Random.Range(0, idleTips.Length);
        TTSProcessCommond cmd = new TTSProcessCommond(idleTips[index],
            EnvInstanceCtrl.Instance._chatRobotDriverIns.id,TTSProcessCommond.SplitText2AudioContent,
            EnvInstanceCtrl.Instance._chatRobotDriverIns.GetSpeakerId(),"chat_tips",
            TokenPlayType.GameMode);
        TTSProcessManager.Ins.AddCommond(cmd);
        return null;
    }


    void ShowWinTrans()
    {
        UniWindowController.current.isTransparent = true;
    }



    // Update is called once per frame
    void Update()
    {
        // Mouse button 1 is the right button; on release the menu is activated and placed at the
        // cursor.
        if (Input.GetMouseButtonUp(1))
        {
            menuObj.gameObject.SetActive(true);
            this.menuObj.ShowMenu(Input.mousePosition);
        }
    }

    

    public void ShowChatContent(string desc)
    {
        // When the bubble page is already shown, this returns without updating its text, so
        // repeated speech events don't open more bubbles.
        if (UIPageCtrl.Instance.HasShowedPage("AISimpleChatCtrlPage"))
        {
            return;
        }

       Camera mainCamera=Camera.main;
       GameObject main = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject();
       // Projects the avatar's head bone to screen space and places the bubble's movable content
       // there before setting its text. This expects the avatar to have an Animator whose humanoid
       // head bone resolves.
       if (main)
       {
           
           
           Animator animator = main.GetComponent<Animator>();
           Transform head = animator.GetBoneTransform(HumanBodyBones.Head);
           Vector3 screenPos = mainCamera.WorldToScreenPoint(head.transform.position);
           var simpleChat=UIPageCtrl.Instance.ShowPage("AISimpleChatCtrlPage", UIPageCtrl.Instance.transform,false);
           UIPageCtrl.Instance.SetContentScreenPos(
               simpleChat.GetComponentInChildren<UIMovePart>().GetContent(), screenPos,true);
           simpleChat.GetComponentInChildren<SimpleChatContent>().chatContent.text = desc;

       }
    }
}
}
