/*
 * Settings page with five content panels switched by a toggle group, plus buttons for saving the
 * current stage under a new name, starting a new app, clearing resource data and leaving. Saving
 * and starting new both go through a yes/no name popup whose callback gets the choice and the
 * typed text. After either, currentStageChanged is raised and the project list is rebuilt. Each
 * time the page is enabled it returns to the first panel.
 */
using Content.Scritps;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class SettingPage : MonoBehaviour
{
    public GameObject newAppProject;
    public GameObject saveAsStageBtn;
    public GameObject exitSettingBtn;
    public GameObject bigSettingBackBtn;
    public GameObject clearResDataBtn;
    public TMP_InputField inputField;
    public AppProjectCtrl appProjectCtrl;
    public GameObject FileConent;
    public GameObject LanguageConent;
    public GameObject ChatGPTVITSContent;
    public GameObject DebugContent;
    public GameObject AboutContent;

    public UIToggleGroupComponent ToggleGroupComponent;
    
    private void Awake()
    {
        FileConent.SetActive(false);
        LanguageConent.SetActive(false);
        AboutContent.SetActive(false);
        DebugContent.SetActive(false);
        ChatGPTVITSContent.SetActive(false);
        // Panels start hidden; OnToggle then shows one at a time.
        ToggleGroupComponent.DoLoad(OnToggle);

    }

    private void OnToggle(int obj)
    {
        FileConent.SetActive(false);
        LanguageConent.SetActive(false);
        AboutContent.SetActive(false);
        DebugContent.SetActive(false);
        ChatGPTVITSContent.SetActive(false);

        // Index 0 is the file panel, 1 language, 2 ChatGPTVITSContent, 3 debug and 4 about.
        var content = obj switch
        {
            0 => FileConent,
            1 => LanguageConent,
            2 => ChatGPTVITSContent,
            3 => DebugContent,
            4 => AboutContent,
        };
        content.SetActive(true);
    }

    public void OnEnable()
    {
        ToggleGroupComponent.OpenWithToggleIndex(0);
    }
    
    void Start()
    {
        UGUIEventListener.Get(saveAsStageBtn).onClick = OnSaveAsBtn;
        UGUIEventListener.Get(newAppProject).onClick = OnNewAppProject;
        UGUIEventListener.Get(exitSettingBtn).onClick = OnExitSettingBtn;
        UGUIEventListener.Get(bigSettingBackBtn).onClick = OnBigSettingBackBtn;
        UGUIEventListener.Get(clearResDataBtn).onClick = OnClearResData;
    }

    private void OnExitSettingBtn(GameObject obj)
    {
        Content.Scritps.UIPageCtrl.Instance.HideSetting();
    }

    private void OnClearResData(GameObject obj)
    {
        DictDataManager.Instance.ClearResData();
    }

    private void OnBigSettingBackBtn(GameObject obj)
    {
        Content.Scritps.UIPageCtrl.Instance.HideSetting();
    }

    private void OnSaveAsBtn(GameObject obj)
    {

        Content.Scritps.UIPageCtrl.Instance.ShowSaveStagePop("Please Input SaveAs Name", "yes", "no", OnSaveAsCall);
    }

    /// <summary>
    /// Returns false without saving for an empty or already-used name, after showing a tip; the
    /// result lets OnNewAppCall start a new app only once the save succeeded.
    /// </summary>
    private bool SaveAsFile(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            Content.Scritps.UIPageCtrl.Instance.ShowTips("please input stage name,saved failed!");
            return false;
        }

        if (DictDataManager.Instance.HasAppProject(text))
        {
            Content.Scritps.UIPageCtrl.Instance.ShowTips("repeated stage name,saved failed!");
            return false;
        }

        DictDataManager.Instance.SaveAppProjectDataAs(text);

        Content.Scritps.UIPageCtrl.Instance.ShowTips("saved success!");

        AppProjectCtrl.currentStageChanged?.Invoke();

        appProjectCtrl.ShowFiles();

        return true;
    }

    private void OnNewAppProject(GameObject go)
    {
        // An unsaved stage first asks for a save-as name, and the popup's answer continues in
        // OnNewAppCall.
        if (DictDataManager.Instance.CurStageNotSaved())
        {
            Content.Scritps.UIPageCtrl.Instance.ShowSaveStagePop("Whether to save the current stage?", "yes", "no", OnNewAppCall);
            return;
        }
        SureNewApp();

    }

    private void OnSaveAsCall(bool obj, string saveAsName)
    {
        if (obj)
        {
            SaveAsFile(saveAsName);
        }
    }

    /// <summary>
    /// Yes saves under the typed name and starts a new app only if that save worked, so a failed
    /// save leaves the current stage in place; no starts a new app without saving.
    /// </summary>
    private void OnNewAppCall(bool obj, string newProject)
    {
        if (obj)
        {
            if (SaveAsFile(newProject))
            {
                SureNewApp();
            }
        }
        else
        {
            SureNewApp();
        }
    }

    /// <summary>
    /// Opens a new app, then tells listeners and rebuilds the project list so the grid reflects the
    /// new current app.
    /// </summary>
    private void SureNewApp()
    {
        Content.Scritps.VRMInstanceCtrl.Instance.NewApp();
        AppProjectCtrl.currentStageChanged?.Invoke();

        appProjectCtrl.ShowFiles();
    }

    public void ShowToggle(string toggleName)
    {
        ToggleGroupComponent.OpenWithToggleName(toggleName);
    }
}
