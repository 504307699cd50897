/*
 * Debug panel that binds sliders and a toggle to DebugSetting static fields, PlayerPrefs keys and
 * other controllers. Most sliders act as switches, where any value above zero means on; the camera
 * factor sliders pass their raw values. Start adds the listeners and loads initial values with
 * SetValueWithoutNotify, so loading doesn't fire the handlers. OnEnable refreshes several values
 * every time the panel is shown.
 */
using System;
using System.Collections.Generic;
using MediaPipe.FaceMesh;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
public class DebugPage : MonoBehaviour
{
    public Toggle showTouchInfo;
    public GameObject touchInfoContent;
    public TMP_Text touchMove;
    public TMP_Text touchScale;
    public Slider moveFactor;
    public Slider zoomInFactor;
    public Slider rotationFactor;
    public GameObject lowMemoryBtn;
    public Slider showDebugBtn;
    public Slider cacheAvatar;
    public Slider showCaptureNode;
    public Slider compressTexture;
    public Slider reflectionTexture;
    public Slider arMode;
    public Slider splitMesh;
    public Slider forwardVPN;
    TouchHelpMono _touchHelpMono;
    void Start()
    {
        showDebugBtn.onValueChanged.AddListener(OnShowDebug);
        cacheAvatar.onValueChanged.AddListener(OnCacheAvatar);
        showTouchInfo.onValueChanged.AddListener(OnShowTouchInfo);
        // Looked up once in Start; if no touch helper exists at that point, the touch readout
        // never updates.
        _touchHelpMono = GameObject.FindObjectOfType<TouchHelpMono>();
        moveFactor.onValueChanged.AddListener(OnMoveFactor);
        zoomInFactor.onValueChanged.AddListener(OnZoomInFactor);
        rotationFactor.onValueChanged.AddListener(OnRotationFactor);
        showCaptureNode.onValueChanged.AddListener(OnShowCaptureNode);
        
        // The camera factors are shown at their current values without writing them back.
        moveFactor.SetValueWithoutNotify(DebugSetting.cameraMoveFactor);
        zoomInFactor.SetValueWithoutNotify(DebugSetting.cameraZoomInFactor);
        rotationFactor.SetValueWithoutNotify(DebugSetting.cameraRotationFactor);
        
        MILAREL.UI.UGUIEventListener.Get(lowMemoryBtn).onClick = OnLowMemoryDebug;
        compressTexture.onValueChanged.AddListener(OnCompressTexture);
        // Compress-texture defaults to 1 and reflection defaults to 0 when their keys are absent.
        // Both are stored as 0/1 ints under the same keys their handlers write.
        int val = PlayerPrefs.GetInt("DebugSetting_CompressTexture", 1);
        compressTexture.SetValueWithoutNotify(val);
        reflectionTexture.onValueChanged.AddListener(OnRreflectionTexture);
        var reflectionVal = PlayerPrefs.GetInt("DebugSetting_RreflectionTexture", 0);
        reflectionTexture.SetValueWithoutNotify(reflectionVal);
        // The arMode and forwardVPN sliders get no initial value here, so they start at the value
        // set in the scene.
        arMode.onValueChanged.AddListener( ARMode);
        
        splitMesh.onValueChanged.AddListener( OnSplitMesh);
        // Shows the stored avatar-split flag as 1 or 0.
        splitMesh.SetValueWithoutNotify(DebugSetting.GetAvatarSplit()?1:0);
        
        forwardVPN.onValueChanged.AddListener( OnforwardVPN);
    }

    private void OnforwardVPN(float arg0)
    {
        Content.ChatGPT.ChatGPTConfig.SETGPTForwardRequest(arg0>0);
    }

    void ResetDropDwon()
    {
       var speakers = TTSCtrl.GetSpeakders();
       // Returns early when there is no speaker list.
       if (speakers == null)
       {
           return;

       }
       List<TMP_Dropdown.OptionData> newOptions = new List<TMP_Dropdown.OptionData>(speakers.Count);
       for (int i = 0; i < speakers.Count; i++)
       {
           newOptions.Add(new TMP_Dropdown.OptionData() { text= speakers[i]});
       } 
       
    }

    private void OnSplitMesh(float arg0)
    {
        DebugSetting.SetAvatarSplit(arg0>0);
    }

    void ARMode(float arg0)
    {
        // Any value above zero opens the AR mode page; zero closes it.
        if (arg0 > 0)
        {
            UIPageCtrl.Instance.OpenARModePage();
        }
        else
        {
            UIPageCtrl.Instance.CloseARModePage();
        }      
        
    }

    private void OnRreflectionTexture(float arg0)
    {
        // Saves the flag and shows or hides the reflection object immediately.
        PlayerPrefs.SetInt("DebugSetting_RreflectionTexture",(arg0 > 0)?1:0  );
        VRMInstanceCtrl.Instance.relfectionIns.SetActive(arg0 > 0);
    }

    private void OnCompressTexture(float arg0)
    {
        // Only the preference is stored; nothing else changes here.
        PlayerPrefs.SetInt("DebugSetting_CompressTexture", (arg0 > 0) ? 1 : 0);
    }

    private void OnShowCaptureNode(float arg0)
    {
        DebugSetting.showCaptureNode = arg0>0;
    }

    private void OnLowMemoryDebug(GameObject obj)
    {
        // The cache is released first so its assets are no longer referenced when unused assets
        // are unloaded, and a garbage collection follows.
        GlobalResManager.Instance.ReleaseCacheData();
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private void OnRotationFactor(float arg0)
    {
        DebugSetting.cameraRotationFactor = arg0;
    }

    private void OnZoomInFactor(float arg0)
    {
        DebugSetting.cameraZoomInFactor = arg0;
    }

    private void OnMoveFactor(float arg0)
    {
        DebugSetting.cameraMoveFactor = arg0;
    }

    private void Update()
    {
         // While touch info is on, each frame shows the move direction to four decimals, for
         // example "X:0.1250,Y:-0.5000".
         if (DebugSetting.showTouchInfo&&_touchHelpMono)
         {
             touchMove.text = "X:" + _touchHelpMono.GetMoveDir().x.ToString("F4") +
                              ",Y:" + _touchHelpMono.GetMoveDir().y.ToString("F4");
             
         }
    }

    private void OnShowTouchInfo(bool arg0)
    {
        // The toggle also shows or hides the touch info panel.
        DebugSetting.showTouchInfo = arg0;
        touchInfoContent.SetActive(DebugSetting.showTouchInfo);
    }

    private void OnCacheAvatar(float arg0)
    {
        DebugSetting.cacheAvatar = arg0 > 0;
    }

    private void OnEnable()
    {
        // Re-read on every enable, so the panel matches the current DebugSetting values without
        // firing any handlers.
        showDebugBtn.SetValueWithoutNotify(DebugSetting.showOptimizeInfo?1:0);
        cacheAvatar.SetValueWithoutNotify(DebugSetting.cacheAvatar ? 1 : 0);
        showTouchInfo.SetIsOnWithoutNotify(DebugSetting.showTouchInfo);
        touchInfoContent.SetActive(DebugSetting.showTouchInfo);
        ResetDropDwon();
    }

    private void OnShowDebug(float arg0)
    {
        // Also shows or hides the profile page to match the new value.
        DebugSetting.showOptimizeInfo = arg0 > 0;
        if (DebugSetting.showOptimizeInfo)
        {
            UIPageCtrl.Instance.ShowProfilePage();
        }
        else
        {
            UIPageCtrl.Instance.HideProfilePage();
        }
    }
}
}
