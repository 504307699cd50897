/*
 * Switches the stage between editing and playback, and sends each playback command to the
 * environment and to every team avatar. EnterPlayMode starts the camera and music from the current
 * app, binds each avatar's pose and emotion, and marks the stage Playing and unpaused.
 * ExchangePlayState toggles pause only while Playing. GetCurrentTime and GetVideoTime report the
 * largest frame value among the camera and all avatars, so the longest track sets the timeline.
 */
using Content.Scritps.Ctrl.ItemCtrl;
using Content.Scritps.Model;

namespace Content.Scritps
{
    public class StageInstanceCtrl
    {
        static StageInstanceCtrl _Instance;
        
        public static StageInstanceCtrl Instance
            {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new StageInstanceCtrl();
                }

                return _Instance;
            }
        }
        
        public enum StageState
        {
            Editor,
            Playing
        }
        
        /// <summary>
        /// Starts as Editor, the enum's default value, because nothing assigns it before
        /// EnterPlayMode.
        /// </summary>
        public StageState stageState { get; private set; }

        public bool IsPaused = false;


        public void EnterPlayMode()
        {
            EnvInstanceCtrl.Instance.PlaRes();
            TeamInstanceCtrl.Instance.EnterStagePlay();
            stageState = StageState.Playing;
            IsPaused = false;
        }

        public void ExitPlayMode()
        {
            // IsPaused is not cleared here. The next EnterPlayMode resets it, and
            // ExchangePlayState ignores it while in Editor.
            stageState = StageState.Editor;

            EnvInstanceCtrl.Instance.ExitPlay();
            
            VRMInstanceCtrl.Instance.ResumeCameraToStageEditor();
            TeamInstanceCtrl.Instance.ExitStagePlay();
        }

        /// <summary>
        /// 切换播放状态
        /// </summary>
        /// <returns></returns>
        public bool ExchangePlayState()
        {
            // In Editor the flag is returned unchanged, and nothing is paused or resumed.
            if (stageState == StageState.Playing)
            {
                IsPaused = !IsPaused;
                if (IsPaused)
                {
                    PausePlayMode();
                }
                else
                {
                    ContinuePlayMode();
                }
            }

            return IsPaused;
        }

        /// <summary>
        /// 归于摄像机的控制
        /// </summary>
        private void ContinuePlayMode()
        {
            EnvInstanceCtrl.Instance.ContinuePlay();
            foreach (var sceneAvatarCtrl in TeamInstanceCtrl.Instance.GetSceneAvatarCtrls())
            {
                sceneAvatarCtrl.ContinuePlay();
            }
        }

        /// <summary>
        /// 归于摄像机的控制
        /// </summary>
        private  void PausePlayMode()
        {
            // The environment comes first, then each avatar in list order; ContinuePlayMode uses
            // the same order.
            EnvInstanceCtrl.Instance.PausePlay();
            foreach (var sceneAvatarCtrl in TeamInstanceCtrl.Instance.GetSceneAvatarCtrls())
            {
                sceneAvatarCtrl.PausePlay();
            }
        }

        public void ForwardBack(int addFrame)
        {
            // The environment passes addFrame unchanged to the camera and the music.
            EnvInstanceCtrl.Instance.ForwardBack(in addFrame);
            foreach (var sceneAvatarCtrl in TeamInstanceCtrl.Instance.GetSceneAvatarCtrls())
            {
                sceneAvatarCtrl.ForwardBack(addFrame);
            }
        }

        /// <summary>
        /// percent 0-1
        /// </summary>
        /// <param name="percent"></param>
        public void JumpToPercent(float percent)
        {
            // The 0-1 value goes unchanged to the environment and to each avatar; nothing here
            // clamps it.
            EnvInstanceCtrl.Instance.JumpToPercent(in percent);
            foreach (var sceneAvatarCtrl in TeamInstanceCtrl.Instance.GetSceneAvatarCtrls())
            {
                sceneAvatarCtrl.JumpToPercent(percent);
            }
        }

        /// <summary>
        /// 音乐相机 动捕动作时间 缺返回
        /// </summary>
        public int GetCurrentTime()
        {
            // CreateEnvModel must have run, since GetCamera returns null before that.
            var cameraTime = EnvInstanceCtrl.Instance.GetCamera().GetCurrentPlayTimeFrame();
            
            // Because max starts at 0, an empty team leaves only the camera value to compare.
            // Example: camera 120 and avatars at 90 and 150 give max 150, and 150 is returned.
            var max = 0;
            foreach (var sceneAvatarCtrl in TeamInstanceCtrl.Instance.GetSceneAvatarCtrls())
            {
                var time = sceneAvatarCtrl.GetCurrentPlayTime();
                if (time > max)
                {
                    max = time;
                }
            }

            return cameraTime > max ? cameraTime : max;
        }

        /// <summary>
        /// 音乐相机 动捕动作时间 缺返回
        /// </summary>
        public int GetVideoTime()
        {
            // Same maximum as GetCurrentTime, but over resource lengths: camera 300 with avatars
            // 280 and 310 returns 310.
            var cameraTime = EnvInstanceCtrl.Instance.GetCamera().GetResTimeFrame();
            
            var max = 0;
            foreach (var sceneAvatarCtrl in TeamInstanceCtrl.Instance.GetSceneAvatarCtrls())
            {
                var time = sceneAvatarCtrl.GetResTime();
                if (time > max)
                {
                    max = time;
                }
            }

            return cameraTime > max ? cameraTime : max;
        }
    }
}
