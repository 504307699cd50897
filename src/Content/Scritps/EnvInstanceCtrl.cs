/*
 * Holds the environment controllers for the stage: music, camera pose, scene and environment
 * color, plus a chat robot driver. CreateEnvModel must run first, since every other method uses
 * the fields it fills. PlayEnvModel loads the scene and color from the current app data, and
 * PlaRes starts the camera and music. The playback calls (pause, continue, seek, step, exit,
 * reset) are passed to the camera and the music only, camera first, and never reach the scene or
 * the color controller.
 */
using Content.Scritps.Ctrl.ItemCtrl;
using UnityEngine;
using Content.ChatRobotCtrl;

namespace Content.Scritps
{
    public class EnvInstanceCtrl
    {
        static EnvInstanceCtrl _instance;
        /// <summary>
        /// Created lazily on first access and then kept, since _instance is set nowhere else.
        /// </summary>
        public static EnvInstanceCtrl Instance
        {
            get
            {
                if (_instance == null){ _instance = new EnvInstanceCtrl();}
                return _instance;
            }
        }
        
        private MusicCtrl curMusic = null;

        private SceneCtrl curScene = null;
        
        private CameraPoseCtrl curCamera = null;
        
        private EnvColorCtrl curEnvColor = null;

        public ChatRobotDriverIns _chatRobotDriverIns;

        public MusicCtrl GetMusic()
        {
            return curMusic;
        }


        public CameraPoseCtrl GetCamera()
        {
            return curCamera;
        }

        /// <summary>
        /// 所有环境相关的初始化
        /// </summary>
        public void CreateEnvModel()
        {
            // The loaded scene must hold an active AudioSource and a CameraInterController:
            // FindObjectOfType gives null otherwise, .gameObject then throws, and the later fields
            // stay unset.
            GameObject parent = GameObject.FindObjectOfType<AudioSource>().gameObject;
            curMusic = new MusicCtrl(parent);

            GameObject parentCamera = GameObject.FindObjectOfType<CameraInterController>().gameObject;
            curCamera = new CameraPoseCtrl(parentCamera);

            curScene = new SceneCtrl();

            Util.ResetTrans(curScene.GetCtrlRoot().transform);
            
            curEnvColor = new EnvColorCtrl();
            
            _chatRobotDriverIns = ChatRobotDriverIns.CreateIns(0);
        }

        public void PlayEnvModel()
        {
            // Each item uses the current app's own choice and falls back to the first registered
            // item of its type. The [0] lookups run before the fallback is known to be needed, so
            // at least one Scene item and one EnvColor item must exist even when the app sets
            // both.
            var curApp = DictDataManager.Instance.GetCurApp();
            var curSceneResItem = DictDataManager.Instance.GetResItems(ItemType.Scene)[0];
            var curEnvColorResItem = DictDataManager.Instance.GetResItems(ItemType.EnvColor)[0];
            curScene.PlayRes(curApp.sceneResItem ?? curSceneResItem);

            curEnvColor.PlayRes(curApp.envColorResItem ?? curEnvColorResItem);
        }


        
        /// <summary>
        /// 重制CameraCtrl 的播放状态
        /// </summary>
        public void ResetCtrlState()
        {
            curCamera.ResetState();
            curMusic.ResetState();
        }

        public BaseCtrl GetScene()
        {
            return curScene;
        }

        public BaseCtrl GetEnvColor()
        {
            return curEnvColor;
        }

        public void ExitPlay()
        {
            curCamera.ExitPlay();
            curMusic.ExitPlay();
        }

        public void ForwardBack(in int addFrame)
        {
            curCamera.ForwardBack(addFrame);
            curMusic.ForwardBack(addFrame);
        }

        public void JumpToPercent(in float percent)
        {
            curCamera.JumpToPercent(percent);
            curMusic.JumpToPercent(percent);
        }

        public void PausePlay()
        {
            curCamera.PausePlay();
            curMusic.PausePlay();
        }

        public void ContinuePlay()
        {
            curCamera.ContinuePlay();
            curMusic.ContinuePlay();
        }

        /// <summary>
        /// Starts the camera and the music only for items the current app sets; a null item leaves
        /// that controller as it was.
        /// </summary>
        public void PlaRes()
        {
            var curApp = DictDataManager.Instance.GetCurApp();
            if (curApp.cameraResItem != null)
            {
                curCamera.PlayRes(curApp.cameraResItem);
            }
            if (curApp.musicResItem != null)
            {
                curMusic.PlayRes(curApp.musicResItem);
            }
        }
    }
}
