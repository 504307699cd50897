/*
 * Static event hub: each OnX method raises the matching static Action if anything subscribed, a
 * second bus maps message ids to multicast handler delegates, and nested data classes keep camera
 * and avatar pose values in static instances. Nothing here owns that state; any caller may read or
 * overwrite the static fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlobalInteraction
{
    #region --> slider统一处理
    /// <summary>
    /// Subscribers attach with += and must detach themselves; raising an empty field does nothing
    /// because of the null-conditional calls below.
    /// </summary>
    public static Action<float> avatorSlider;
    public static Action<float> cameraSlider;
    public static Action<float> cameraSliderAdd;
    public static void AddCameraSlider(float magnitude)
    {
        cameraSliderAdd?.Invoke(magnitude);
    }
    public static void OnCameraSliderChange(float arg0)
    {
        cameraSlider?.Invoke(arg0);
    }

    public static void OnAvatorSliderChange(float arg0)
    {
        avatorSlider?.Invoke(arg0);
    }
    #endregion


    #region --> 加载ItemType逻辑处理

    public static Action<ResItem, ItemType> avatorPoseChanged;
    public static Action<ResItem, ItemType> avatorEmotionChanged;
    public static Action<ResItem, ItemType> cameraPoseChanged;
    public static Action<ResItem, ItemType> musicChanged;
    public static Action<ResItem, ItemType> onimportOpenedProcess;
    public static Action<string> onImportZipDir;
    public static Action<ResItem, ItemType> onFreshResItem;
    public static Action<Dictionary<string, string>> onWifiUploadFiles;
    public static Vector3 initCameraPose;
    public static Vector3 initCameraRotation;
    public static float initFOV;
    public static void OnAvatorPoseChange(ResItem resItem, ItemType itemType)
    {
        avatorPoseChanged?.Invoke(resItem, itemType);
    }
    public static void OnAvatorEmotionChange(ResItem resItem, ItemType itemType)
    {
        avatorEmotionChanged?.Invoke(resItem, itemType);
    }
    /// <summary>
    /// Unlike its neighbours this goes through the id bus rather than an Action field, and itemType
    /// is dropped; only resItem reaches the AvatarChange handlers.
    /// </summary>
    public static void OnAvatorChange(ResItem resItem, ItemType itemType)
    {
        GlobalInteraction.Invoke(GlobalInteractionMessageId.AvatarChange, resItem);
    }

    public static void OnCameraPoseChange(ResItem resItem, ItemType itemType)
    {
        cameraPoseChanged?.Invoke(resItem, itemType);
    }
    public static void OnMusicChange(ResItem resItem, ItemType itemType)
    {
        musicChanged?.Invoke(resItem, itemType);
    }

    public static void OnImportOpendedProcess(ResItem resItem, ItemType itemType)
    {
        onimportOpenedProcess?.Invoke(resItem, itemType);
    }
    public static void OnImportUnZipDir(string zipDirPath)
    {
        onImportZipDir?.Invoke(zipDirPath);
    }

    public static void OnWifiUploadFiles(Dictionary<string, string> uploadFiles)
    {
        onWifiUploadFiles?.Invoke(uploadFiles);
    }

    public static void OnFreshResItem(ResItem resItem, ItemType itemType)
    {
        onFreshResItem?.Invoke(resItem, itemType);
    }
    #endregion

    #region --> 系统缓存数据
    /// <summary>
    /// Created eagerly so readers never see null; all three classes share the camera fields, and
    /// the two avatar classes add position and Euler angles.
    /// </summary>
    public static StageData stageData = new StageData();
    public class StageData
    {
        //舞台下的摄像机物理参数
        public Vector3 editCameraPose;
        public Vector3 editCameraRotation;
        public float editFOV;
    }

    public static AvatarHomeData avatarHomeData = new AvatarHomeData();
    public class AvatarHomeData
    {
        //舞台下的摄像机物理参数
        public Vector3 editCameraPose;
        public Vector3 editCameraRotation;
        public float editFOV;

        //主页面下的模特物理参数
        public Vector3 avatarPos;
        public Vector3 avatarEuler;
    }

    public static AvatarGameData avatarGameData = new AvatarGameData();
    public class AvatarGameData
    {
        //舞台下的摄像机物理参数
        public Vector3 editCameraPose;
        public Vector3 editCameraRotation;
        public float editFOV;

        //主页面下的模特物理参数
        public Vector3 avatarPos;
        public Vector3 avatarEuler;
    }

    #endregion


    /// <summary>
    /// Each id maps to one multicast delegate built up by Register and taken apart by UnRegister.
    /// </summary>
    public static Dictionary<GlobalInteractionMessageId, Func<object, object>> onActions = new();
    public static void Register(GlobalInteractionMessageId id, Func<object, object> OnCall)
    {
        // The key is seeded with null so the combine below works on first registration; combining
        // null with OnCall yields OnCall alone.
        if (!onActions.TryGetValue(id, out _))
            onActions[id] = null;
        onActions[id] = onActions[id] + OnCall;
    }
    public static void UnRegister(GlobalInteractionMessageId id, Func<object, object> OnCall)
    {
        if (!onActions.TryGetValue(id, out _))
            onActions[id] = null;
        // Removing a handler that is not present leaves the delegate unchanged; removing the last
        // one stores null, which Invoke then reports as an error rather than an unregistered-id
        // warning.
        onActions[id] = onActions[id] - OnCall;
    }

    public static object Invoke(GlobalInteractionMessageId id, object obj = null)
    {
        if (onActions.TryGetValue(id, out Func<object, object> handlers))
        {
            if (handlers == null)
            {
                Debug.LogError(" register id is nil:" + id.ToString());
                return null;
            }

            // With several handlers all run in order and only the last one's return value is
            // returned.
            return handlers.Invoke(obj);
        }
        else
        {
            // Unknown ids just log and return null, so callers must handle a null result.
            Debug.LogWarning("not register id:" + id.ToString());
        }

        return null;
    }


}
