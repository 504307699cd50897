/*
 * Binds the settings panel's sliders and physics dropdown to the static DebugSetting values, and
 * binds the language controls to TextManager. Start wires the listeners and fills the physics
 * dropdown. It then passes the stored DebugSetting values through the same handlers so the labels
 * match the current state. A change of physics type reloads the model through VRMInstanceCtrl. The
 * subscription to TextManager's language event is removed in OnDestroy.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MILAREL.UI;
using Keiwando.NFSO;

namespace Content.Scritps
{
    public class BaseContentSetting : MonoBehaviour
    {
        #region setting
        public TMP_Text animFPS;
        public TMP_Text physicFPS;
        public TMP_Text renderFPS;
        public Slider animFPSSlider;
        public Slider physicFPSSlider;
        public Slider renderFPSSlider;
        public TMP_Dropdown dropPhysicType;
        #endregion

        #region Language setting
        public TMP_Dropdown I18NDropDown;
        public GameObject customLanguageBtn;
        public GameObject useInAPPLanguageBtn;
        #endregion


        private void Start()
        {
            animFPSSlider.onValueChanged.AddListener(OnAnimFPS);
            physicFPSSlider.onValueChanged.AddListener(OnPhysicFPS);
            renderFPSSlider.onValueChanged.AddListener(OnRenderFPS);

            InitDropPhysictTyps();
            dropPhysicType.onValueChanged.AddListener(OnDropPhysicType);
            // SetValueWithoutNotify shows the stored type without firing OnDropPhysicType, which
            // would reload the model at startup; the options must already be filled.
            dropPhysicType.SetValueWithoutNotify((int)Content.Scritps.DebugSetting.physicType);
            
            // Calling the handlers directly updates the labels and writes the same values back to
            // DebugSetting; the sliders' own positions are not set here.
            OnRenderFPS(Content.Scritps.DebugSetting.TargetRenderFPS);
            OnPhysicFPS(Content.Scritps.DebugSetting.TargetPhysicsFPS);
            OnAnimFPS(Content.Scritps.DebugSetting.TargetAnimFPS);



            //Language
            UGUIEventListener.Get(customLanguageBtn).onClick = OnCustomLanague;
            UGUIEventListener.Get(useInAPPLanguageBtn).onClick = OnInAppLanague;
            I18NDropDown.onValueChanged.AddListener(OnLanugeChange);
            // The dropdown index is used as the Language enum value, so the option order must
            // follow the enum.
            I18NDropDown.SetValueWithoutNotify((int)TextManager.CurLanguage);
            TextManager.onLanguageChange.AddListener(OnLanugeChangeEvent);
            OnLanugeChangeEvent();
            

        }

        private void OnDestroy()
        {
            TextManager.onLanguageChange.RemoveListener(OnLanugeChangeEvent);
        }

        /// <summary>
        /// Option order must match the PhysicType enum values, because OnDropPhysicType casts the
        /// selected index straight to PhysicType.
        /// </summary>
        private void InitDropPhysictTyps()
        {
            dropPhysicType.options.Clear();
            dropPhysicType.options.Add(new TMP_Dropdown.OptionData(Content.Scritps.PhysicType.Unity.ToString()));
            dropPhysicType.options.Add(new TMP_Dropdown.OptionData(Content.Scritps.PhysicType.Bullet.ToString()));
            dropPhysicType.options.Add(new TMP_Dropdown.OptionData(Content.Scritps.PhysicType.ADB.ToString()));
            dropPhysicType.options.Add(new TMP_Dropdown.OptionData(Content.Scritps.PhysicType.VRM.ToString()));
            dropPhysicType.options.Add(new TMP_Dropdown.OptionData(Content.Scritps.PhysicType.MagicCloth2.ToString()));
        }

        private void OnDropPhysicType(int arg0)
        {
            Content.Scritps.DebugSetting.physicType = (Content.Scritps.PhysicType)arg0;
            VRMInstanceCtrl.Instance.Reload();
        }

        void OnRenderFPS(float arg0)
        {
            // The slider's float is truncated, so 59.9 is shown and stored as 59.
            renderFPS.text = TextManager.GetText("渲染帧率") + ((int)arg0);
            Content.Scritps.DebugSetting.TargetRenderFPS = (int)arg0;
        }

        void OnPhysicFPS(float arg0)
        {
            physicFPS.text = TextManager.GetText("物理帧率") + ((int)arg0);
            Content.Scritps.DebugSetting.TargetPhysicsFPS = (int)arg0;
        }

        void OnAnimFPS(float arg0)
        {
            animFPS.text = TextManager.GetText("动画帧率") + ((int)arg0);
            Content.Scritps.DebugSetting.TargetAnimFPS = (int)arg0;
        }

        #region language setting event
        void OnLanugeChangeEvent()
        {
            // Only one button is visible: while an external file is in use the in-app option is
            // offered, otherwise the custom one.
            customLanguageBtn.SetActive(!TextManager.UseOutAppFilePath);
            useInAPPLanguageBtn.SetActive(TextManager.UseOutAppFilePath);
            
        }

        void OnInAppLanague(GameObject obj)
        {
            TextManager.UseInAPPLanguage();       
        }

        void OnCustomLanague(GameObject ogj)
        {
            SupportedFileType[] fileTypes = { SupportedFileType.PlainText };
            // The picker only offers plain text files; a chosen file goes to NFSOFileXProcess, and
            // a cancel only logs.
            NativeFileSO.shared.OpenFile(fileTypes, (bool fileWasOpened, OpenedFile file) =>
            {
                if (fileWasOpened)
                {
                    XDebug.LogWarning("OpenFile file:" + file.Name);
                    NFSOFileXProcess.PushCustomLanagueOpenedFile(file);
                }
                else
                {
                    XDebug.LogWarning("not open");
                }
            });
        }

        void OnLanugeChange(int arg0)
        {
            TextManager.CurLanguage = (Language)arg0;
        }
        #endregion
    }
}
