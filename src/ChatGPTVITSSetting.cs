/*
 * Settings panel for the chat and speech services. It picks the MoeGoe executable, model and
 * config files, edits the chat API key and the speech token and locale, tunes three synthesis
 * scales, chooses the TTS engine and voice, and switches two auto-chat flags. Start wires every
 * control to a handler that writes straight into the matching config class or static setting.
 * FreshSetInfo runs on OnEnable, and again after a file pick via the refreshSetinfo flag polled in
 * Update. It reloads every control from stored state with the WithoutNotify setters, so loading
 * values does not fire the handlers back.
 */
using UnityEngine;
using Keiwando.NFSO;
using Content.VITS.MoeGoe.Scritps;
using System.IO;
using Content.ChatGPT;
using Content.MicroPhone;
using Content.Scritps;
using UnityEngine.UI;
using TMPro;
using MILAREL.UI;
using System.Collections.Generic;
public class ChatGPTVITSSetting : MonoBehaviour
{
    /// <summary>
    /// Path fields are filled by FreshSetInfo, and their text turns red when the path does not
    /// point to an existing file.
    /// </summary>
    public TMP_InputField moegoe;
    public TMP_InputField model;
    public TMP_InputField config;

    public TMP_InputField chatGPTToken;
    public TMP_InputField azureSpeechToken;
    public TMP_InputField azureSpeechLocal;

    public GameObject moegoeBtn;
    public GameObject modelBtn;
    public GameObject configBtn;
    public GameObject chatGPTTokenBtn;
    public GameObject azurTokenBtn;
    public GameObject clearchatGPTTokenBtn;
    public GameObject clearazurTokenBtn;


    /// <summary>
    /// The three scale sliders are applied together: whichever one moves, all three current values
    /// are converted to decimal and sent in a single UpdateLENGTHSCALE call.
    /// </summary>
    public Slider LENGTHSCALE;
    public Slider NOISESCALE;
    public Slider NOISESCALEW;
    public TMP_Dropdown switchAudio;

    public TMP_Dropdown audioAvatar;

    /// <summary>
    /// Both sliders act as on/off switches: any value above 0 means on, and FreshSetInfo writes
    /// back 1 or 0.
    /// </summary>
    public Slider autoChatContentPop;
    public Slider autoChat;
    private void Start()
    {
        UGUIEventListener.Get(moegoeBtn).onClick = OnmoegoeBtn;
        UGUIEventListener.Get(modelBtn).onClick = OnmodelBtn;
        UGUIEventListener.Get(configBtn).onClick = OnconfigBtn;
        UGUIEventListener.Get(chatGPTTokenBtn).onClick = OnchatGPTTokenBtn;
        UGUIEventListener.Get(azurTokenBtn).onClick = OnazurTokenBtn;
        UGUIEventListener.Get(clearchatGPTTokenBtn).onClick = OnclearchatGPTTokenBtn;
        UGUIEventListener.Get(clearazurTokenBtn).onClick = OnclearazurTokenBtn;


        LENGTHSCALE.onValueChanged.AddListener(OnLENGTHSCALE);
        NOISESCALE.onValueChanged.AddListener(OnNOISESCALE);
        NOISESCALEW.onValueChanged.AddListener(OnNOISESCALEW);
        switchAudio.onValueChanged.AddListener(OnswitchAudio);

        audioAvatar.onValueChanged.AddListener(OnaudioAvatar);

        autoChatContentPop.onValueChanged.AddListener(OnautoChatContentPop);
        autoChat.onValueChanged.AddListener(OnautoChat);
    }



    private void OnautoChat(float arg0) {
        DebugSetting.autoChat = arg0 > 0;
    }

    private void OnNOISESCALEW(float arg0)
    {
        // arg0 is ignored; the slider's own value is read along with the other two, so each call
        // carries the full set.
        Main.moeGoeVITSMono.UpdateLENGTHSCALE(System.Convert.ToDecimal(LENGTHSCALE.value), System.Convert.ToDecimal(NOISESCALE.value), System.Convert.ToDecimal(NOISESCALEW.value));
    }

    private void OnNOISESCALE(float arg0)
    {
        Main.moeGoeVITSMono.UpdateLENGTHSCALE(System.Convert.ToDecimal(LENGTHSCALE.value), System.Convert.ToDecimal(NOISESCALE.value), System.Convert.ToDecimal(NOISESCALEW.value));
    }

    private void OnLENGTHSCALE(float arg0)
    {
        var moeGoeVitsMono = Main.moeGoeVITSMono;
        moeGoeVitsMono.GetMoeGoeTTSImp();
        moeGoeVitsMono.UpdateLENGTHSCALE(System.Convert.ToDecimal(LENGTHSCALE.value), System.Convert.ToDecimal(NOISESCALE.value), System.Convert.ToDecimal(NOISESCALEW.value));
    }

    private void OnautoChatContentPop(float arg0)
    {
        DebugSetting.autoPopChatContent = arg0 > 0;
    }
    /// <summary>
    /// Options are cleared first, so a null list leaves the dropdown empty. Otherwise there is one
    /// option per name, in list order, and each option's index is the speaker index later passed to
    /// SetSpeaker.
    /// </summary>
    void InputDropDown(TMP_Dropdown dropdown, List<string> speakers)
    {
        dropdown.options.Clear();
        if (speakers == null) return;
        TMP_Dropdown.OptionData[] options = new TMP_Dropdown.OptionData[speakers.Count];
        for (int i = 0; i < speakers.Count; i++)
        {
            options[i] = new TMP_Dropdown.OptionData(speakers[i]);
        }
        dropdown.options.AddRange(options);
    }

    private void OnaudioAvatar(int arg0)
    {
        UnityEngine.Debug.LogWarning("avatar audio:" + arg0);
        // The dropdown index goes straight to SetSpeaker, so it must match the order of the list
        // given to InputDropDown.
        EnvInstanceCtrl.Instance._chatRobotDriverIns.SetSpeaker(in arg0);
    }

    private void OnswitchAudio(int arg0)
    {
        UnityEngine.Debug.LogWarning("switch audio engine:" + arg0);
        // The dropdown index is cast to TTSType, so option i selects the enum member whose value
        // is i. FreshSetInfo adds MICRO then MOEGOE, and this only lines up if those members are 0
        // and 1.
        TTSCtrl.TtsType = (TTSType)arg0;
        // Switching engine changes the voice list, so the voice dropdown is rebuilt and set back
        // to the first entry, which is shown and spoken with even when the index was 0 already.
        InputDropDown(audioAvatar, TTSCtrl.GetSpeakders());
        audioAvatar.SetValueWithoutNotify(0);
        audioAvatar.RefreshShownValue();
        OnaudioAvatar(0);
    }

    private void OnclearazurTokenBtn(GameObject obj)
    {
        // Clears the stored token and empties both fields, so the panel matches what is stored.
        MicroSpeachConfig.ClearToken();

        azureSpeechToken.text = "";
        azureSpeechLocal.text = "";
    }

    private void OnclearchatGPTTokenBtn(GameObject obj)
    {
        ChatGPTConfig.DeleteCustomAPI();
        chatGPTToken.text = "";
    }

    private void OnazurTokenBtn(GameObject obj)
    {
        // Token and locale are saved together from the current field text.
        MicroSpeachConfig.UpdateToken(azureSpeechToken.text, azureSpeechLocal.text);
    }

    private void OnchatGPTTokenBtn(GameObject obj)
    {
        ChatGPTConfig.SetCustomAPI(chatGPTToken.text);
    }

    private void OnconfigBtn(GameObject obj)
    {
        SupportedFileType[] fileTypes = new SupportedFileType[] { SupportedFileType.AI_TEXT_VIDEO_CONFIG };
        var moeGoeVitsMono = Main.moeGoeVITSMono;
        // On success the callback only stores the path and raises refreshSetinfo, and Update
        // redraws the fields on the next frame. A cancelled pick only logs and changes nothing.
        NativeFileSO.shared.OpenFile(fileTypes, (bool fileWasOpened, OpenedFile file) =>
        {
            if (fileWasOpened)
            {
                Debug.LogWarning("OpenFile file:" + file.Name);
                moeGoeVitsMono.SetConfigPath(file.FullName);
                refreshSetinfo = true;
            }
            else
            {
                Debug.LogWarning("not open");
            }
        });
    }

    private void OnmodelBtn(GameObject obj)
    {
        SupportedFileType[] fileTypes = new SupportedFileType[] { SupportedFileType.AI_TEXT_VIDEO_MODEL };
        var moeGoeVitsMono = Main.moeGoeVITSMono;
        NativeFileSO.shared.OpenFile(fileTypes, (bool fileWasOpened, OpenedFile file) =>
        {
            if (fileWasOpened)
            {
                Debug.LogWarning("OpenFile file:" + file.Name);
                moeGoeVitsMono.SetModelPath(file.FullName);
                refreshSetinfo = true;
            }
            else
            {
                Debug.LogWarning("not open");
            }
        });
    }

    private void OnmoegoeBtn(GameObject obj)
    {
        SupportedFileType[] fileTypes = new SupportedFileType[] { SupportedFileType.AI_TEXT_VIDEO_EXE };
        var moeGoeVitsMono = Main.moeGoeVITSMono;
        NativeFileSO.shared.OpenFile(fileTypes, (bool fileWasOpened, OpenedFile file) =>
        {
            if (fileWasOpened)
            {
                Debug.LogWarning("OpenFile file:" + file.Name);
                moeGoeVitsMono.SetEXEPath(file.FullName);
                refreshSetinfo = true;
            }
            else
            {
                Debug.LogWarning("not open");
            }
        });
    }

    private void OnSetClose(GameObject obj)
    {
    }

    /// <summary>
    /// Set by the three file-picker callbacks and consumed once per frame in Update.
    /// </summary>
    private bool refreshSetinfo = false;

    private void Update()
    {
        if (refreshSetinfo)
        {
            // Cleared before refreshing, so several picks within one frame cause a single refresh.
            refreshSetinfo = false;
            FreshSetInfo();
        }
    }

    private void OnEnable()
    {
        FreshSetInfo();
    }

    private void FreshSetInfo()
    {
        var moeGoeVitsMono = Main.moeGoeVITSMono;
        // The implementation object supplies the current scale values shown on the three sliders.
        MoeGoeTTSImp imp = moeGoeVitsMono.GetMoeGoeTTSImp();

        model.text = moeGoeVitsMono.GetModelPath();
        // An empty or stale path gives File.Exists false and shows red. The same check is repeated
        // for config and executable.
        model.textComponent.color = File.Exists(model.text) ? Color.white : Color.red;
        config.text = moeGoeVitsMono.GetConfigPath();
        config.textComponent.color = File.Exists(config.text) ? Color.white : Color.red;
        moegoe.text = moeGoeVitsMono.GetEXEPath();
        moegoe.textComponent.color = File.Exists(moegoe.text) ? Color.white : Color.red;


        // Key fields are read directly from PlayerPrefs under these keys, not through
        // ChatGPTConfig or MicroSpeachConfig.
        chatGPTToken.text = PlayerPrefs.GetString("ChatGPT_APIKey");

        azureSpeechToken.text = PlayerPrefs.GetString("AZure_Speech_Token");
        azureSpeechLocal.text = PlayerPrefs.GetString("AZure_Speech_Local");


        // Scales are stored as decimal and pass through double to float. Setting them without
        // notify avoids sending them straight back through UpdateLENGTHSCALE.
        LENGTHSCALE.SetValueWithoutNotify((float)System.Convert.ToDouble(imp.LENGTHSCALE));
        NOISESCALE.SetValueWithoutNotify((float)System.Convert.ToDouble(imp.NOISESCALE));
        NOISESCALEW.SetValueWithoutNotify((float)System.Convert.ToDouble(imp.NOISESCALEW));

        // Engine options are rebuilt on every refresh in a fixed order, and the selection is the
        // current TtsType cast to int.
        switchAudio.options.Clear();
        switchAudio.options.Add(new TMP_Dropdown.OptionData() { text = TTSType.MICRO.ToString() });
        switchAudio.options.Add(new TMP_Dropdown.OptionData() { text = TTSType.MOEGOE.ToString() });
        switchAudio.SetValueWithoutNotify((int)TTSCtrl.TtsType);

        // The voice list is rebuilt, but its selected index is left as is, unlike OnswitchAudio,
        // which resets it to 0.
        InputDropDown(audioAvatar, TTSCtrl.GetSpeakders());


        // Flags show as slider values 1 or 0.
        autoChatContentPop.SetValueWithoutNotify(DebugSetting.autoPopChatContent ? 1 : 0);
        autoChat.SetValueWithoutNotify(DebugSetting.autoChat ? 1 : 0);
    }
}
