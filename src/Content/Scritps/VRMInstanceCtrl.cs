/*
 * Keeps one shared controller that finds the scene's root objects, starts the environment model
 * and records the starting camera position, rotation and field of view as a baseline. It then
 * switches the app between a stage view under SceneRoot and an avatar view under AvatarRoot.
 * LoadInitModel has to run before the other members, because they read the roots, the stage part
 * and the baseline camera values it fills in. Entering either view swaps which avatars exist (team
 * or home) and restores the camera from that view's saved edit data in GlobalInteraction. New,
 * open and reload all destroy every avatar before rebuilding data or models.
 */
using System;
using Content.Scritps.Ctrl.ItemCtrl;
using PMXExport;
using UnityEngine;
using UnityWebServer;

namespace Content.Scritps
{
    public class VRMInstanceCtrl
    {
        public GameObject AvatarRoot;
        /// <summary>
        /// Backing field for Instance, created on first access with a plain constructor, so every
        /// Unity reference below stays null until LoadInitModel fills it in.
        /// </summary>
        private static VRMInstanceCtrl _Instance;
        public GameObject SceneRoot;
        public Transform[] SceneRootAvatarNodes;
        public GameObject PoolRoot;

        public GameObject MeshPoolRoot;
        public GameObject relfectionIns;

        private WebServerCtx webServerCtx;
        public StageRootPart stageRootPart;
        public static VRMInstanceCtrl Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance  = new VRMInstanceCtrl();
                }
             return _Instance;
            }
        }
        
        public WebServerCtx GetWeb()
        {
            return webServerCtx;
        }
        
        /// <summary>
        /// Order matters here: CreateEnvModel must run before the camera is read, and the three
        /// Reset calls must come after the baseline is stored, since they copy it.
        /// </summary>
        public void LoadInitModel()
        {
            // GameObject.Find only returns active objects, so these roots must be active when this
            // runs or the fields stay null.
            AvatarRoot = GameObject.Find("AvatarRoot");
            SceneRoot = GameObject.Find("SceneRoot");
            PoolRoot = GameObject.Find("PoolRoot");
            // Created at runtime and marked DontDestroyOnLoad so the mesh pool survives scene
            // loads.
            MeshPoolRoot = new ("MeshPoolRoot");
            UnityEngine.Object.DontDestroyOnLoad(MeshPoolRoot);

            stageRootPart = GameObject.FindObjectOfType<StageRootPart>();
            // Throws if the scene has no StageRootPart, because FindObjectOfType then returns
            // null.
            SceneRootAvatarNodes = stageRootPart.roots;
            webServerCtx = UnityEngine.Object.FindObjectOfType<WebServerCtx>();
           
            EnvInstanceCtrl.Instance.CreateEnvModel();

            GlobalInteraction.initCameraPose = EnvInstanceCtrl.Instance.GetCamera().GetResObject().transform.localPosition;
            GlobalInteraction.initCameraRotation = EnvInstanceCtrl.Instance.GetCamera().GetResObject().transform.localEulerAngles;
            GlobalInteraction.initFOV = EnvInstanceCtrl.Instance.GetCamera().GetResObject().GetComponent<Camera>().fieldOfView;
            ResetStageData();
            ResetHomeData();
            ResetGameData();


            relfectionIns = GameObject.Instantiate(Resources.Load<GameObject>("ReflectionRenderer"));
            GlobalResManager.Instance.RegisterPoolSource("ReflectionRenderer",relfectionIns);

            // The key defaults to 0, so the reflection renderer stays hidden unless the stored
            // setting is exactly 1.
            bool isShow = PlayerPrefs.GetInt("DebugSetting_RreflectionTexture",0) == 1;
            relfectionIns.SetActive(isShow);
        }

        
        private void ResetStageData()
        {
            GlobalInteraction.stageData.editCameraPose = GlobalInteraction.initCameraPose;
            GlobalInteraction.stageData.editCameraRotation = GlobalInteraction.initCameraRotation;
            GlobalInteraction.stageData.editFOV = GlobalInteraction.initFOV;
        }
        /// <summary>
        /// Like the home reset, this scales z by 0.6: a baseline z of -10 becomes -6, which puts
        /// the camera 40% closer to the origin along z.
        /// </summary>
        private void ResetGameData()
        {
            GlobalInteraction.avatarGameData.editCameraPose = GlobalInteraction.initCameraPose;
            GlobalInteraction.avatarGameData.editCameraPose.z *= 0.6f;
            GlobalInteraction.avatarGameData.editCameraRotation = GlobalInteraction.initCameraRotation;
            GlobalInteraction.avatarGameData.editFOV = GlobalInteraction.initFOV;
        }
        private void ResetHomeData()
        {
            GlobalInteraction.avatarHomeData.editCameraPose = GlobalInteraction.initCameraPose;
            GlobalInteraction.avatarHomeData.editCameraPose.z *= 0.6f;

            GlobalInteraction.avatarHomeData.editCameraRotation = GlobalInteraction.initCameraRotation;
            GlobalInteraction.avatarHomeData.editFOV = GlobalInteraction.initFOV;

        }
        /// <summary>
        /// Removes both the stage team avatars and the home avatar, whichever view is active.
        /// </summary>
        private void DestroyAllModels()
        {
            TeamInstanceCtrl.Instance.DeleteTeamAvatars();
            HomeInstanceCtrl.Instance.DestroyHomeAvatar();
        }

        /// <summary>
        /// Only restores the stage camera while the stage view is active, so a reset in the avatar
        /// view leaves its camera alone.
        /// </summary>
        public void ResetCtrlState()
        {
            EnvInstanceCtrl.Instance.ResetCtrlState();
      
            if (SceneRoot.activeSelf)
            {
                ResumeCameraToStageEditor();
            }
        }

        /// <summary>
        /// Environment items come from EnvInstanceCtrl, and avatar, animation and emotion items
        /// come from the home avatar's controller; any other ItemType throws.
        /// </summary>
        public BaseCtrl GetItemCtrl(ItemType itemPreviewItemType)
        {
            switch (itemPreviewItemType)
            {
                case ItemType.Music:
                    return EnvInstanceCtrl.Instance.GetMusic();
                case ItemType.Scene:
                    return EnvInstanceCtrl.Instance.GetScene();
                case ItemType.CameraPose:
                    return EnvInstanceCtrl.Instance.GetCamera();
                case ItemType.EnvColor:
                    return EnvInstanceCtrl.Instance.GetEnvColor();
                case ItemType.Avator:
                case ItemType.Anim:
                case ItemType.Emotion:
                    return HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(itemPreviewItemType);
                default:
                    throw new ArgumentOutOfRangeException(nameof(itemPreviewItemType));
            }
        }


        /// <summary>
        /// Hides the avatar view, replaces the home avatar with the team avatars, stops playback
        /// and moves the camera to its saved stage pose.
        /// </summary>
        public void EnterMainScene()
        {
            SceneRoot.SetActive(true);
            AvatarRoot.SetActive(false);
            
            HomeInstanceCtrl.Instance.DestroyHomeAvatar();
            TeamInstanceCtrl.Instance.CreateTeamAvatars();
            EnvInstanceCtrl.Instance.ExitPlay();
            ResumeCameraToStageEditor();
        }

        /// <summary>
        /// Mirror of EnterMainScene: the team avatars are deleted and the home avatar is created
        /// before the camera moves to its home pose.
        /// </summary>
        public void EnterAvatarScene()
        {
            AvatarRoot.SetActive(true);
            SceneRoot.SetActive(false);
           
            TeamInstanceCtrl.Instance.DeleteTeamAvatars();
            HomeInstanceCtrl.Instance.CreateHomeAvatar();
            EnvInstanceCtrl.Instance.ExitPlay();
            ResumeCameraToHomeEditor();
        }
        
        public void ResumeCameraToStageEditor()
        {
            CameraPoseCtrl ctrl = EnvInstanceCtrl.Instance.GetCamera();
            ctrl.GetResObject().transform.localPosition = GlobalInteraction.stageData.editCameraPose;
            ctrl.GetResObject().transform.localEulerAngles = GlobalInteraction.stageData.editCameraRotation;

            ctrl.GetResObject().GetComponent<Camera>().fieldOfView = GlobalInteraction.stageData.editFOV;
            // The stage camera pivots around a point one unit up from the origin.
            ctrl.GetResObject().GetComponent<CameraInterController>().ResetRotationPos(Vector3.up);
        }

        public void ResumeCameraToHomeEditor()
        {
            CameraPoseCtrl ctrl = EnvInstanceCtrl.Instance.GetCamera();
            ctrl.GetResObject().transform.localPosition = GlobalInteraction.avatarHomeData.editCameraPose;
            ctrl.GetResObject().transform.localEulerAngles = GlobalInteraction.avatarHomeData.editCameraRotation;

            ctrl.GetResObject().GetComponent<Camera>().fieldOfView = GlobalInteraction.avatarHomeData.editFOV;
            
            // Pivots one unit above the home avatar's position, so the orbit follows wherever the
            // avatar stands.
            ctrl.GetResObject().GetComponent<CameraInterController>().ResetRotationPos(GlobalInteraction.avatarHomeData.avatarPos + Vector3.up);
        }

        /// <summary>
        /// Drops any saved home camera edits by resetting them to the baseline before applying
        /// them.
        /// </summary>
        public void ResumeCameraToHomeInit()
        {
            ResetHomeData();
            ResumeCameraToHomeEditor();
        }
        /// <summary>
        /// Uses the baseline directly and leaves avatarHomeData unchanged. It negates z and turns
        /// yaw by 180 degrees, so a baseline z of -10 and yaw 0 become z 6 and yaw 180, viewing the
        /// avatar from the other side.
        /// </summary>
        public void ResumeCameraToHomeMotionEditor()
        {
            CameraPoseCtrl ctrl = EnvInstanceCtrl.Instance.GetCamera();
            ctrl.GetResObject().transform.localPosition = new Vector3(GlobalInteraction.initCameraPose.x, GlobalInteraction.initCameraPose.y, -GlobalInteraction.initCameraPose.z * 0.6f);
            ctrl.GetResObject().transform.localEulerAngles = new Vector3(GlobalInteraction.initCameraRotation.x, GlobalInteraction.initCameraRotation.y + 180, GlobalInteraction.initCameraRotation.z);
            ctrl.GetResObject().GetComponent<Camera>().fieldOfView = GlobalInteraction.initFOV;
            ctrl.GetResObject().GetComponent<CameraInterController>().ResetRotationPos(Vector3.up);
        }

        /// <summary>
        /// Same order as OpenApp, but starts with fresh data instead of loading a file.
        /// </summary>
        public void NewApp()
        {
            Instance.DestroyAllModels();
            DictDataManager.Instance.NewAppData();
            EnvInstanceCtrl.Instance.PlayEnvModel();
            UIPageCtrl.Instance.OpenMainPage();
        }
        
        public void OpenApp(string filePath)
        {
            Instance.DestroyAllModels();
            DictDataManager.Instance.OpenAppData(filePath);
            EnvInstanceCtrl.Instance.PlayEnvModel();
            UIPageCtrl.Instance.OpenMainPage();
        }

        /// <summary>
        /// Export only works when the current home avatar's resource URL ends in ".vrm", ignoring
        /// case; otherwise it logs an error and returns.
        /// </summary>
        public void ExportPMX(string savePath)
        {
            
            BaseCtrl ctrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);
            if (!ctrl.GetBindResItem().resUrl.ToLower().EndsWith(".vrm"))
            {
                Debug.LogError("不支持导出");
                return;
                
            }
            GameObject resObj = ctrl.GetResObject();
            Debug.LogWarning("save path:" + savePath);
            // The export runs as a component added to the avatar's object, which receives the
            // target path through Init.
            resObj.gameObject.AddComponent<VRMToPMXExporter>().Init(savePath);
        }
        
        /// <summary>
        /// Frees cached resources, unloads unused assets and forces a collection, then rebuilds
        /// only the avatars for whichever view is active in the hierarchy.
        /// </summary>
        public void Reload()
        {
            Instance.DestroyAllModels();
            GlobalResManager.Instance.ReleaseCacheData();
            Resources.UnloadUnusedAssets();
            GC.Collect();

            if (Instance.AvatarRoot.activeInHierarchy)
            {
                HomeInstanceCtrl.Instance.CreateHomeAvatar();

                HomeInstanceCtrl.Instance.LoadHomeAvatar();
            }
            else
            {
                
                TeamInstanceCtrl.Instance.CreateTeamAvatars();
            }
          
           
        }
    }
}
