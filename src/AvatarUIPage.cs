/*
 * Drives the avatar editing screen. Buttons swap the edit panel for one sub-mode panel at a time:
 * play, T-pose, emotion capture, full capture, material, mesh split, game play, skin change or
 * girlfriend mode. Each mode is left through an exit callback that restores editMode. Scene work
 * goes to HomeInstanceCtrl's scene avatar controller and EnvInstanceCtrl, and page opening goes to
 * UIPageCtrl. Pose, emotion, avatar, music and camera labels follow selection events from
 * avatarPreviewCtrl and ItemPreviewCtrl. Start wires listeners once, while OnEnable refreshes the
 * labels and panels each time the page shows.
 */
using System;
using Content.Scritps;
using Keiwando.NFSO;
using PMXExport;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRM;


public class AvatarUIPage : MonoBehaviour
{
    public GameObject import;
    public GameObject export;
    public GameObject exit;
    public GameObject tPose;
    public GameObject emotionCapture;
    public GameObject fullCapture;
    /// <summary>
    /// On import, the name of the first active toggle's GameObject is parsed as an ItemType, so
    /// toggle names must match ItemType members.
    /// </summary>
    public ToggleGroup toggleGroup;

    public TMP_Text pose;
    public TMP_Text emotion;
    public TMP_Text avatar;
    public TMP_Text music;
    public TMP_Text camera;
    public Toggle isShowBone;
    public AvatarPreviewCtrl avatarPreviewCtrl;
    public GameObject playBtn;
    public GameObject playMode;
    public GameObject editMode;
    public GameObject animEditorMode;

    public GameObject emotionEditorMode;


    public GameObject fullCaptureEditorMode;

    public GameObject materialEditorMode;
    public GameObject meshSplitMode;
    public GameObject gamePlayMode;
    public GameObject changeSkinMode;
    public GameObject girlFirendMode;

    public GameObject licenseBtn;
    public GameObject materialBtn;
    public GameObject avatarSplitBtn;
    public GameObject gamePlayBtn;
    public GameObject changeSKinBtn;
    public GameObject girlFriendBtn;

    /// <summary>
    /// Assigning onClick with = replaces any earlier handler on each listener. Each sub-mode
    /// panel's AnimEditorPage receives the exit callback that closes it.
    /// </summary>
    private void Start()
    {
        MILAREL.UI.UGUIEventListener.Get(exit).onClick = OnExit;
        MILAREL.UI.UGUIEventListener.Get(import).onClick = OnImportClick;
        MILAREL.UI.UGUIEventListener.Get(playBtn).onClick = OnPlayClick;
        MILAREL.UI.UGUIEventListener.Get(export).onClick = OnExportClick;
        MILAREL.UI.UGUIEventListener.Get(tPose).onClick = OnTpose;
        MILAREL.UI.UGUIEventListener.Get(licenseBtn).onClick = OnLicenseBtn;
        MILAREL.UI.UGUIEventListener.Get(materialBtn).onClick = OnMaterialBtn;
        MILAREL.UI.UGUIEventListener.Get(avatarSplitBtn).onClick = OnAvatarSplitBtnBtn;
        MILAREL.UI.UGUIEventListener.Get(gamePlayBtn).onClick = OnGamePlayBtnBtn;
        MILAREL.UI.UGUIEventListener.Get(changeSKinBtn).onClick = OnChangeSkinBtn;
        MILAREL.UI.UGUIEventListener.Get(girlFriendBtn).onClick = OnGirlFriendBtn;


        MILAREL.UI.UGUIEventListener.Get(emotionCapture).onClick = OnCaptureEmotion;
        MILAREL.UI.UGUIEventListener.Get(fullCapture).onClick = OnCaptureFull;

        isShowBone.onValueChanged.AddListener(OnShowBone);
        avatarPreviewCtrl.onSelectSceneAvatar += ONSelectSceneAvatar;

        playMode.GetComponent<PlayingPage>().SetCallBack(OnContinuePlay, OnExitPlay, OnForwardBack, OnJumpTo,
            OnGetCurrent);
        animEditorMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitAnimEditor);
        emotionEditorMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitEmotionEditor);
        fullCaptureEditorMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitFullCaptureEditor);
        materialEditorMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitMaterilEditor);
        meshSplitMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitMeshSplitEditor);
        gamePlayMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitGamePlay);
        changeSkinMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitChangeSkin);
        girlFirendMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitGirlFriend);
        ItemPreviewCtrl.toggleSelect += OnToggleSelect;
        // Applies the Avator button layout at once, before any toggle event arrives.
        OnToggleSelect(ItemType.Avator);
    }

    void OnDestroy()
    {
        // The static toggleSelect subscription is added once in Start and removed only here, so it
        // stays active while the page is disabled.
        ItemPreviewCtrl.toggleSelect -= OnToggleSelect;
    }

    private void OnExitGirlFriend()
    {
        girlFirendMode.SetActive(false);
        editMode.SetActive(true);
        UIPageCtrl.Instance.HideGirlFriendPage();
    }

    private void OnExitChangeSkin()
    {
        changeSkinMode.SetActive(false);
        editMode.SetActive(true);
        UIPageCtrl.Instance.HideChangePage();
    }

    private void OnChangeSkinBtn(GameObject obj)
    {
        // Skin change needs the loaded avatar's Animator to have an Avatar assigned. Otherwise a
        // tip is shown and the panels stay as they are.
        var avatorCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl()
            .GetCtrl(ItemType.Avator);
        var avatarObj = avatorCtrl.GetResObject();
        var anim = avatarObj.GetComponent<Animator>();

        if (anim.avatar == null)
        {
            UIPageCtrl.Instance.ShowTips("只支持角色模型进行装扮");
            return;
        }

        changeSkinMode.SetActive(true);
        editMode.SetActive(false);
        UIPageCtrl.Instance.OpenChangeSKinPage();
    }

    private void OnGirlFriendBtn(GameObject go)
    {
        // Girlfriend mode is refused on the macOS player, the macOS editor and iOS. All other
        // platforms switch panels.
        if (Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.IPhonePlayer)
        {
            UIPageCtrl.Instance.ShowTips(TextManager.GetText("Not Support On OSX Or IPhone"));
            return;
        }

        girlFirendMode.SetActive(true);
        editMode.SetActive(false);
        var avatorCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);
        UIPageCtrl.Instance.OpenGirlFriendPage();
    }


    private void OnExitGamePlay()
    {
        gamePlayMode.SetActive(false);
        editMode.SetActive(true);
        UIPageCtrl.Instance.HideGamePlayPage();
    }

    private void OnGamePlayBtnBtn(GameObject obj)
    {
        gamePlayMode.SetActive(true);
        editMode.SetActive(false);
        UIPageCtrl.Instance.OpenGamePlayPage();
    }


    void OnExitMaterilEditor()
    {
        editMode.SetActive(true);
        materialEditorMode.SetActive(false);
        UIPageCtrl.Instance.HideMaterialPage();
    }

    void OnOpenMaterilEditor()
    {
        editMode.SetActive(false);
        materialEditorMode.SetActive(true);
        UIPageCtrl.Instance.ShowMaterialPage();
    }


    /// <summary>
    /// Full capture stops playback with ExitPlay before opening the full landmark page, while
    /// emotion capture uses ResetState. Both exits call ResetState.
    /// </summary>
    private void OnCaptureFull(GameObject obj)
    {
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ExitPlay();
        UIPageCtrl.Instance.ShowFullLandMarkPage();
        fullCaptureEditorMode.SetActive(true);
        editMode.SetActive(false);
    }

    void OnExitFullCaptureEditor()
    {
        fullCaptureEditorMode.SetActive(false);
        editMode.SetActive(true);
        UIPageCtrl.Instance.HideFullLandMarkPage();
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ResetState();
    }


    private void OnCaptureEmotion(GameObject obj)
    {
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ResetState();
        UIPageCtrl.Instance.ShowFaceLandMarkPage();
        emotionEditorMode.SetActive(true);
        editMode.SetActive(false);
    }

    void OnExitEmotionEditor()
    {
        emotionEditorMode.SetActive(false);
        editMode.SetActive(true);
        UIPageCtrl.Instance.HideFaceLandMarkPage();
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ResetState();
    }


    /// <summary>
    /// Export and T-pose show only for Avator, emotion capture only for Emotion, and full capture
    /// only for Anim. Any other type hides all four.
    /// </summary>
    private void OnToggleSelect(ItemType obj)
    {
        export.SetActive(obj == ItemType.Avator);
        tPose.SetActive(obj == ItemType.Avator);
        emotionCapture.SetActive(obj == ItemType.Emotion);
        fullCapture.SetActive(obj == ItemType.Anim);
    }


    private void OnMaterialBtn(GameObject go)
    {
        OnOpenMaterilEditor();
    }

    private void OnAvatarSplitBtnBtn(GameObject go)
    {
        editMode.SetActive(false);
        meshSplitMode.SetActive(true);
        UIPageCtrl.Instance.OpenMeshSplitPage();
    }

    void OnExitMeshSplitEditor()
    {
        UIPageCtrl.Instance.HideMeshSplitPage();
        editMode.SetActive(true);
        meshSplitMode.SetActive(false);
    }


    /// <summary>
    /// Chooses the license view by the lower-cased extension of fullResUrl. For .vrm it reads
    /// VRMMeta from the loaded object, for .pmx it passes the URL, and anything else shows a No
    /// License tip.
    /// </summary>
    private void OnLicenseBtn(GameObject lic)
    {
        var avatorCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl()
            .GetCtrl(ItemType.Avator);
        var avatarRes = avatorCtrl.GetBindResItem();


        if (avatarRes.fullResUrl.ToLower().EndsWith(".vrm"))
        {
            VRMMeta vrmMeta = avatorCtrl.GetResObject().GetComponent<VRMMeta>();
            UIPageCtrl.Instance.ShowVRMLicensePage(vrmMeta);
        }
        else if (avatarRes.fullResUrl.ToLower().EndsWith(".pmx"))
        {
            UIPageCtrl.Instance.ShowPMXLicensePage(avatarRes.fullResUrl, true);
        }
        else
        {
            UIPageCtrl.Instance.ShowTips("No License");
        }
    }


    /// <summary>
    /// Entering T-pose pairs with OnExitAnimEditor, which calls ExitTpose and restores the edit
    /// panel.
    /// </summary>
    private void OnTpose(GameObject obj)
    {
        editMode.SetActive(false);
        animEditorMode.SetActive(true);
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ShowTpose();
    }

    void OnExitAnimEditor()
    {
        animEditorMode.SetActive(false);
        editMode.SetActive(true);
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ExitTpose();
    }

    private void OnShowBone(bool arg0)
    {
        if (arg0)
        {
            HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ShowBone();
        }
        else
        {
            HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().HideBone();
        }
    }

    /// <summary>
    /// Export accepts only sources whose resUrl ends in .vrm, compared case-insensitively.
    /// Otherwise it shows a tip and stops before any dialog opens.
    /// </summary>
    private void OnExportClick(GameObject obj)
    {
        var avatorCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl()
            .GetCtrl(ItemType.Avator);
        var avatarRes = avatorCtrl.GetBindResItem();
        if (!avatarRes.resUrl.ToLower().EndsWith(".vrm"))
        {
            UIPageCtrl.Instance.ShowTips("Only Support VRM format");
            Debug.LogError("不支持导出");
            return;
        }


        GameObject go = avatorCtrl.GetResObject();
        // For an object named Model, the initial folder is persistentDataPath/ModelPMX and the
        // default name is Model_Export.
        string initialPath = Application.persistentDataPath + "/" + go.gameObject.name + "PMX";
        string defaultName = go.name + "_Export";
        FileToSave file2save = new FileToSave(initialPath, defaultName, null);
        // The callback receives a success flag and the chosen path. A false flag logs and returns,
        // and a true flag hands the path to NFSOFileXProcess.PushExport.
        NativeFileSOMacWin.shared.SelectSavePath(file2save, "保存PMX目录", "", (b, savePath) =>
        {
            if (!b)
            {
                Debug.LogError("cancle");
                return;
            }

            NFSOFileXProcess.PushExport(savePath);
        });


        Debug.LogWarning("write");
    }

    /// <summary>
    /// This method, OnJumpTo, OnForwardBack, OnContinuePlay and OnExitPlay are the callbacks given
    /// to PlayingPage in Start.
    /// </summary>
    int OnGetCurrent()
    {
        return HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCurrentPlayTime();
    }

    /// <summary>
    /// The avatar and the environment are seeked to the same percent so they stay in step.
    /// </summary>
    void OnJumpTo(float percent)
    {
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().JumpToPercent(percent);
        EnvInstanceCtrl.Instance.JumpToPercent(percent);
    }

    void OnForwardBack(int forward)
    {
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ForwardBack(forward);
        EnvInstanceCtrl.Instance.ForwardBack(forward);
    }

    /// <summary>
    /// Plays the selected pose and emotion together with the environment, then switches to the play
    /// panel.
    /// </summary>
    void OnPlayClick(GameObject obj)
    {
        SceneAvatarData sceneAvatarData = avatarPreviewCtrl.GetSelectSceneAvatarData();
        var avatarPreview = avatarPreviewCtrl.GetSelectAvatar();

        XDebug.Log("play res ");
        EnvInstanceCtrl.Instance.PlaRes();
        // The ?? operator falls back field by field to the preview item's pose when the selection
        // data has none.
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl()
            .PlayRes(sceneAvatarData.pose ?? avatarPreview.sceneAvatarData.pose, ItemType.Anim);
        // Emotion is played separately only when the avatar's CrossAnimPlayerDriver reports
        // WithEmotion as false.
        if (!HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator).GetResObject()
                .GetComponent<CrossAnimPlayerDriver>().WithEmotion())
        {
            HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().PlayRes(
                sceneAvatarData.emotion ?? avatarPreview.sceneAvatarData.emotion, ItemType.Emotion);
        }

        XDebug.Log("play res done");

        playMode.SetActive(true);
        editMode.SetActive(false);

        // The duration is read after both PlayRes calls and passed to PlayingPage.Play.
        int time = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetResTime();

        playMode.GetComponent<PlayingPage>().Play(time);
    }

    /// <summary>
    /// True resumes and false pauses, applied to both the avatar and the environment.
    /// </summary>
    void OnContinuePlay(bool continuePlay)
    {
        if (continuePlay)
        {
            HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ContinuePlay();
            EnvInstanceCtrl.Instance.ContinuePlay();
        }
        else
        {
            HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().PausePlay();
            EnvInstanceCtrl.Instance.PausePlay();
        }
    }

    /// <summary>
    /// Ends environment playback, moves the camera back to the home editor and resets the avatar
    /// before swapping the panels back.
    /// </summary>
    void OnExitPlay()
    {
        EnvInstanceCtrl.Instance.ExitPlay();
        VRMInstanceCtrl.Instance.ResumeCameraToHomeEditor();
        HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().ResetState();
        playMode.SetActive(false);
        editMode.SetActive(true);
    }


    /// <summary>
    /// Runs when avatarPreviewCtrl reports a selected slot and updates the three labels from its
    /// names.
    /// </summary>
    void ONSelectSceneAvatar(SceneAvatarData sceneAvatarData)
    {
        avatar.text = sceneAvatarData.avatar.name;
        emotion.text = sceneAvatarData.emotion.name;
        pose.text = sceneAvatarData.pose.name;
    }

    /// <summary>
    /// Each enable re-reads the selection from avatarPreviewCtrl.Fresh and the current app's music
    /// and camera items, which may be absent, hence the ?. operator. Only the play and T-pose
    /// panels are forced off here.
    /// </summary>
    void OnEnable()
    {
        ItemPreviewCtrl.itemSelect += OnItemSelect;

        var app = DictDataManager.Instance.GetCurApp();
        var sceneAvatarData = avatarPreviewCtrl.Fresh();
        avatar.text = sceneAvatarData.avatar.name;
        emotion.text = sceneAvatarData.emotion.name;
        pose.text = sceneAvatarData.pose.name;
        music.text = app.musicResItem?.name;
        camera.text = app.cameraResItem?.name;
        editMode.SetActive(true);
        playMode.SetActive(false);
        animEditorMode.SetActive(false);
        GlobalInteraction.Register(GlobalInteractionMessageId.AvatarChange, OnAvatarChange);
    }

    object OnAvatarChange(object obj)
    {
        return null;
    }

    /// <summary>
    /// Mirrors OnEnable, so the itemSelect and AvatarChange handlers are active only while the page
    /// is enabled.
    /// </summary>
    void OnDisable()
    {
        ItemPreviewCtrl.itemSelect -= OnItemSelect;
        GlobalInteraction.UnRegister(GlobalInteractionMessageId.AvatarChange, OnAvatarChange);
    }

    /// <summary>
    /// Types other than the five listed change no label, but every selection still goes on to
    /// avatarPreviewCtrl.OnResItemSelect.
    /// </summary>
    void OnItemSelect(ResItem obj, ItemType itemType)
    {
        switch (itemType)
        {
            case ItemType.Anim:
                pose.text = obj.name;
                break;
            case ItemType.Avator:
                avatar.text = obj.name;
                break;
            case ItemType.Emotion:
                emotion.text = obj.name;
                break;
            case ItemType.Music:
                music.text = obj.name;
                break;
            case ItemType.CameraPose:
                camera.text = obj.name;
                break;
        }

        avatarPreviewCtrl.OnResItemSelect(obj, itemType);
    }

    /// <summary>
    /// Project data is saved before the main page opens.
    /// </summary>
    private void OnExit(GameObject obj)
    {
        DictDataManager.Instance.SaveAppProjectData();
        UIPageCtrl.Instance.OpenMainPage();
    }

    private void OnImportClick(GameObject obj)
    {
        string toggleName = toggleGroup.GetFirstActiveToggle().name;
        // A toggle name that is not an ItemType member opens nothing.
        if (Enum.TryParse(toggleName, out ItemType itemType))
        {
            UIPageCtrl.Instance.ShowImportPage(itemType);
        }
    }
}
