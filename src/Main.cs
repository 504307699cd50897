/*
 * Bootstraps the app in Awake by loading the dictionary, base prefabs, system apps and initial
 * model in that order, then in Start hooks file-open events, shows the first page one frame later
 * and saves system cache data every ten seconds. Exceptions logged on any thread are parked in
 * fields and surfaced as a tip from Update, with a growing pause between tips.
 */
using System;
using Content.ChatRobotCtrl;
using Content.Scritps;
using Content.VITS.MoeGoe.Scritps;
using System.Collections;
using UnityEngine;

public class Main : MonoBehaviour
{
    public static MoeGoeVITSMono moeGoeVITSMono;

    private string filePath;

    private WaitForSeconds _waitForSeconds;

    private void Awake()
    {
        //程序在后台运行
        Application.runInBackground = true;

        DebugSetting.SetPlatformCompressTexture();

        LoadDict();
        LoadBasePrefab();
        LoadSystem();
        VRMInstanceCtrl.Instance.LoadInitModel();

        Application.lowMemory += LowMemoryCallbackEvent;
        // The threaded log callback may run off the main thread, so the handler only stores fields
        // and Update does the UI work.
        Application.logMessageReceivedThreaded += Application_logMessageReceived;

        Debug.Log("Main Awake");
    }

    private void LoadSystem()
    {
        SystemCMD.Ins.SearchApp();
    }

    private void LoadBasePrefab()
    {
        moeGoeVITSMono = Util.InstanceGameObject("common/VITSMono").GetComponent<MoeGoeVITSMono>();
        Util.InstanceGameObject("common/UnityWebServer");
        Util.InstanceGameObject("common/Popcron.GizmosInstance");
        Util.InstanceGameObject("common/NativeFileSOUnityEvent");
        Util.InstanceGameObject("common/UIPageCtrl");
        Util.InstanceGameObject("common/AudioRecorder");
    }

    private void LoadDict()
    {
        //init dict color;
        DictDataManager.Instance.Load();
    }

    // Start is called before the first frame update
    private void Start()
    {
        Keiwando.NFSO.NativeFileSOMobile.shared.FilesWereOpened += files =>
        {
            NFSOFileXProcess.Import(files);
        };
        StartCoroutine(_Start());
        StartSystemCacheThread();
    }

    private IEnumerator _Start()
    {
        // Waits one frame before showing the environment model and the first page.
        yield return null;
        EnvInstanceCtrl.Instance.PlayEnvModel();
        //显示ai形象
        UIPageCtrl.Instance.ShowAIDesktopGirlPage();
    }

    private void StartSystemCacheThread()
    {
        filePath = DictDataManager.PersisUserDirPath + "/systemCacheData";
        _waitForSeconds = new WaitForSeconds(10);
        StartCoroutine(_WriteAppSystemCacheData());
    }
    //把一些系统状态缓存起来
    IEnumerator _WriteAppSystemCacheData()
    {
        while(true)
        {
            // The first save happens ten seconds after start; the loop lasts as long as this
            // coroutine keeps running.
            yield return _waitForSeconds;
            DictDataManager.Instance.SaveAppSystemCacheData(filePath);
        }
    }


    public float nextShowedExceptionTimer = 5;
    public bool showedException = false;
    public float showedExceptionTimer = 0;
    public bool exception = false;
    public string exceptionCondition;
    public string exceptionStackTrace;
    // Update is called once per frame
    private void Update()
    {
        //update file process event data!
        NFSOFileXProcess.UpdateEvent();

        // Only one tip is shown per cooldown; exception is cleared here so the log handler can
        // record the next one during the cooldown.
        if (exception && !showedException)
        {
            exception = false;
            showedException = true;
            UIPageCtrl.Instance.ShowExceptionTips(exceptionStackTrace);
        }

        if(showedException)
        {
            showedExceptionTimer += Time.deltaTime;
            if(showedExceptionTimer > nextShowedExceptionTimer)
            {
                showedExceptionTimer = 0;
                // The cooldown grows each time: the first tip blocks others for over 5 s, the
                // second for over 10 s, the third for over 15 s.
                nextShowedExceptionTimer += 5;
                showedException = false;
            }
        }
    }

    private void LowMemoryCallbackEvent()
    {
        Debug.LogError("内存不足，清理一波对象，释放内存");
        GlobalResManager.Instance.ReleaseCacheData();
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        // While one exception is pending, later ones are dropped, so the tip shows the first stack
        // trace.
        if(type == LogType.Exception && !exception)
        {
            exceptionCondition = condition;
            exceptionStackTrace = stackTrace;
            exception = true;
        }
    }
}
