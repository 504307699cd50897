/*
 * Main editing page that switches between the edit, replay and two-avatar chat panels by toggling
 * their GameObjects. It routes sliders to GlobalInteraction, replay controls through PlayingPage
 * callbacks to StageInstanceCtrl, and buttons to UIPageCtrl pages. While enabled it subscribes to
 * three static events. It keeps the stage, camera, music and scene labels current from
 * DictDataManager when the stage changes, and from individual item selections.
 */
using Content.Scritps.Ctrl;
using Keiwando.NFSO;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRoidSDK.Examples.CharacterModelExample;
using MILAREL.UI;

namespace Content.Scritps
{
    public class MainUIPage : MonoBehaviour
    {
        public GameObject openBtn;
        public GameObject exportBtn;
        public GameObject importAvatar;
        public ItemPreviewCtrl itemPreviewCtrl;
        /// <summary>
        /// Each toggle's GameObject name must equal an ItemType member name for OnImportClick to
        /// open an import page.
        /// </summary>
        public ToggleGroup toggleGroup; //左侧选项Toggle父节点



        /// <summary>
        /// 控制角色的滑动杆
        /// </summary>
        public Slider avatorSlider;

        /// <summary>
        /// 相机运镜控制
        /// </summary>
        public Slider cameraSlider;

        /// <summary>
        /// 回放此次舞台
        /// </summary>
        public GameObject rePlay;

        /// <summary>
        /// 当前使用的舞台
        /// </summary>
        public TMP_Text currentStage;


        public GameObject editMode;

        public GameObject playMode;

      
        public TMP_Text curMusic;

        /// <summary>
        /// 当前使用的相机
        /// </summary>
        public TMP_Text curCameraPose;

        /// <summary>
        /// 当前使用的场景动画
        /// </summary>
        public TMP_Text curScene;

        public GameObject importBtn;
        public GameObject settingBtn;

        public GameObject twoChatBtn;
        public GameObject TwoChatMode;

        /// <summary>
        /// The static events are removed again in OnDisable; without that, a disabled or destroyed
        /// page would still be called. Every enable also returns the page to edit mode.
        /// </summary>
        private void OnEnable()
        {
            GlobalInteraction.cameraSliderAdd += OnSliderValueAdd;
            ItemPreviewCtrl.itemSelect += OnItemSelect;
            AppProjectCtrl.currentStageChanged += OnCurrentStageChanged;

            editMode.SetActive(true);
            playMode.SetActive(false);

            Debug.Log("MainPage OnEnable");
            
          
        }

        private void OnCurrentStageChanged()
        {
            currentStage.text = DictDataManager.Instance.GetSys().curAppName;
            var cur = DictDataManager.Instance.GetCurApp();
            // A missing camera, music or scene item sets the matching label to null instead of
            // throwing.
            curCameraPose.text = cur.cameraResItem?.name;
            curMusic.text = cur.musicResItem?.name;
            curScene.text = cur.sceneResItem?.name;
        }

        /// <summary>
        /// 通过UI操控相机，修改相机滑动杆的值
        /// </summary>
        /// <param name="value"></param>
        private void OnSliderValueAdd(float value)
        {
            // Clamp01 keeps the value in 0..1; for example, 0.95 + 0.1 gives 1. Setting value this
            // way raises onValueChanged, so the change reaches
            // GlobalInteraction.OnCameraSliderChange through OnCameraSliderChange.
            cameraSlider.value = Mathf.Clamp01(cameraSlider.value + value);
        }

        private void OnDisable()
        {
            GlobalInteraction.cameraSliderAdd -= OnSliderValueAdd;
            ItemPreviewCtrl.itemSelect -= OnItemSelect;
            AppProjectCtrl.currentStageChanged -= OnCurrentStageChanged;
        }


        private void OnItemSelect(ResItem item, ItemType obj)
        {
            // Avator and SkinPart selections, like any other ItemType not listed, leave every
            // label unchanged.
            switch (obj)
            {
                case ItemType.Avator:
                    break;
                case ItemType.CameraPose:
                    curCameraPose.text = item.name;
                    break;
                case ItemType.SkinPart:
                    break;
                case ItemType.Music:
                    curMusic.text = item.name;
                    break;
                case ItemType.Scene:
                    curScene.text = item.name;
                    break;
            }
        }

        private void Start()
        {
         
        
            MILAREL.UI.UGUIEventListener.Get(importAvatar).onClick = OnImportAvatarClick;

            MILAREL.UI.UGUIEventListener.Get(rePlay).onClick = OnReplayClick;

            // The five PlayingPage callbacks map pause, exit, frame step, percentage jump and
            // current-time query onto StageInstanceCtrl.
            playMode.GetComponent<PlayingPage>().SetCallBack(OnPlayModePause, OnExitPlayMode, OnForwardBack, OnJumpTo, OnGetCurrent);

            MILAREL.UI.UGUIEventListener.Get(twoChatBtn).onClick = OnTwoChatClick;

            TwoChatMode.GetComponent<AnimEditorPage>().SetCallBack(OnExitTwoChatMode);

            avatorSlider.onValueChanged.AddListener(OnAvatorSliderChange);
            cameraSlider.onValueChanged.AddListener(OnCameraSliderChange);

            MILAREL.UI.UGUIEventListener.Get(settingBtn).onClick = OnSettingBtn;

            UGUIEventListener.Get(importBtn).onClick = OnImportClick;

            exportBtn.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                });

            // Filling the labels once here covers the stage that was already current before the
            // OnEnable subscription.
            OnCurrentStageChanged();
        }

        private void OnTwoChatClick(GameObject obj)
        {
            // Two-avatar chat is refused with a tip on the macOS editor, the macOS player and
            // iPhone.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                UIPageCtrl.Instance.ShowTips(TextManager.GetText("Not Support On OSX Or IPhone"));
                return;
            }
            
            // Exactly two avatars are required. With one or three, the user is asked whether to
            // open the avatar page, and the mode is not entered either way.
            if(TeamInstanceCtrl.Instance.GetSceneAvatarCtrls().Count!=2)
            {
                UIPageCtrl.Instance.ShowYesAndNo(TextManager.GetText("请在有两个角色的情况下进入双AI聊天模式!是否进入房间页面编辑角色？"), TextManager.GetText("前往"), TextManager.GetText("取消"), (b) =>
                {
                    if (b)
                    {
                        UIPageCtrl.Instance.ShowAvatarPage();
                    }
                });
                return;
            }

            TwoChatMode.SetActive(true);
            editMode.SetActive(false);
            UIPageCtrl.Instance.ShowPage("TwoGirlChatPage",false);
        }

        private void OnExitTwoChatMode()
        {
            TwoChatMode.SetActive(false);
            editMode.SetActive(true);

            UIPageCtrl.Instance.HidePage("TwoGirlChatPage");
        }

        private void OnSettingBtn(GameObject obj)
        {
            UIPageCtrl.Instance.OpenSetting("");
        }

        private int OnGetCurrent()
        {
            return StageInstanceCtrl.Instance.GetCurrentTime();
        }

        private void OnJumpTo(float percent)
        {
         StageInstanceCtrl.Instance.JumpToPercent(percent);
        }

        private void OnForwardBack(int addFrame)
        {
            StageInstanceCtrl.Instance.ForwardBack(addFrame);
        }

        private void OnReplayClick(GameObject obj)
        {
            editMode.SetActive(false);
            playMode.SetActive(true);
            // Play mode is entered before GetVideoTime is read. That total is passed to
            // PlayingPage.Play, which uses it to scale the progress slider.
            StageInstanceCtrl.Instance.EnterPlayMode();
            var totalTime = StageInstanceCtrl.Instance.GetVideoTime();
            playMode.GetComponent<PlayingPage>().Play(totalTime);
        }

       
        private void OnExitPlayMode()
        {
            editMode.SetActive(true);
            playMode.SetActive(false);
           
            StageInstanceCtrl.Instance.ExitPlayMode();
        }

        /// <summary>
        /// The playing flag is ignored, because ExchangePlayState toggles. It stays in step with
        /// PlayingPage only because both flip once per click after Play marks the page as playing.
        /// </summary>
        private void OnPlayModePause(bool playing)
        {
            StageInstanceCtrl.Instance.ExchangePlayState();
        }

        /// <summary>
        /// 导入模型
        /// </summary>
        /// <param name="obj"></param>
        private void OnImportAvatarClick(GameObject obj)
        {
            UIPageCtrl.Instance.ShowAvatarPage();
        }

        private void OnCameraSliderChange(float arg0)
        {
            GlobalInteraction.OnCameraSliderChange(arg0);
        }

     

        /// <summary>
        /// 改变模型
        /// </summary>
        /// <param name="arg0"></param>
        private void OnAvatorSliderChange(float arg0)
        {
            GlobalInteraction.OnAvatorSliderChange(arg0);
        }

       
        /// <summary>
        /// 本地导入文件
        /// </summary>
        /// <param name="go"></param>
        private void OnImportClick(GameObject go)
        {
            // GetFirstActiveToggle needs at least one toggle switched on. The name is parsed
            // case-sensitively, so a toggle named "Music" opens the music import page, while a
            // name matching no member does nothing.
            if(Enum.TryParse<ItemType>(toggleGroup.GetFirstActiveToggle().name, out var itemType))
            {
                UIPageCtrl.Instance.ShowImportPage(itemType);
            }
        }
        
    }
}
