/*
 * Groups the three controllers of one scene avatar in a dictionary keyed by ItemType: an
 * AvatarCtrl built with no dependency, plus emotion and pose controllers that depend on it and so
 * act on its object. Lifecycle and seek calls go to every entry, play and import calls go to the
 * entry for the given type, and timeline queries are answered by the pose controller alone. The
 * class also builds SceneAvatarData snapshots and switches T-pose and bone display on the avatar
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    public class SceneAvatarCtrl
    {
        private Dictionary<ItemType, BaseCtrl> ctrls = new Dictionary<ItemType, BaseCtrl>();

        public SceneAvatarCtrl(BaseCtrl dependency = null)
        {
            // The avatar controller is created first so it can be handed to the other two as their
            // dependency.
            BaseCtrl _dep = ctrls[ItemType.Avator] = new AvatarCtrl(null);
            ctrls[ItemType.Emotion] = new AvatarEmotionCtrl(_dep);
            ctrls[ItemType.Anim] = new AvatarPoseCtrl(_dep);
        }

        public void ExitPlay()
        {
            foreach (var _ctrl in ctrls.Values)
            {
                _ctrl.ExitPlay();
            }
        }

        public void ContinuePlay()
        {
            foreach (var _ctrl in ctrls.Values)
            {
                _ctrl.ContinuePlay();
            }
        }

        public void PausePlay()
        {
            foreach (var _ctrl in ctrls.Values)
            {
                _ctrl.PausePlay();
            }
        }

        public void ResetState()
        {
            foreach (var _ctrl in ctrls.Values)
            {
                _ctrl.ResetState();
            }
        }


        public void ImportPlayResData(byte[] fileData, ResItem resItem, ItemType itemType)
        {
            // The dictionary indexer throws KeyNotFoundException for any type other than Avator,
            // Emotion or Anim, and the same holds for PlayRes and GetCtrl.
            ctrls[itemType].ImportPlayResData(fileData, resItem);
        }


        public void PlayRes(ResItem resItem, ItemType itemType)
        {
            ctrls[itemType].PlayRes(resItem);
        }

        public BaseCtrl GetCtrl(ItemType item)
        {
            return ctrls[item];
        }


        /// <summary>
        /// Snapshots the bound items. A pose that was never played falls back to the default pose,
        /// and a missing emotion falls back to the first emotion item, so at least one emotion item
        /// must exist.
        /// </summary>
        public SceneAvatarData NewSceneAvatarData()
        {
            SceneAvatarData data = new SceneAvatarData();
            data.avatar = ctrls[ItemType.Avator].GetBindResItem();
            data.pose = ctrls[ItemType.Anim].GetBindResItem();
            if (data.pose == null)
            {
                data.pose = DictDataManager.Instance.DefaultPose;
            }

            data.emotion = ctrls[ItemType.Emotion].GetBindResItem();
            if (data.emotion == null)
            {
                data.emotion = DictDataManager.Instance.GetResItems(ItemType.Emotion)[0];
            }

            return data;
        }

        public void Destroy()
        {
            foreach (var _ctrl in ctrls.Values)
            {
                _ctrl.Destroy();
            }
        }

        public void ForwardBack(int addFrame)
        {
            foreach (var _ctrl in ctrls.Values)
            {
                _ctrl.ForwardBack(addFrame);
            }
        }

        public void JumpToPercent(float percent)
        {
            foreach (var _ctrl in ctrls.Values)
            {
                _ctrl.JumpToPercent(percent);
            }
        }

        /// <summary>
        /// Timeline position and length come only from the pose controller.
        /// </summary>
        public int GetCurrentPlayTime()
        {
            return ctrls[ItemType.Anim].GetCurrentPlayTimeFrame();
        }

        public int GetResTime()
        {
            return ctrls[ItemType.Anim].GetResTimeFrame();
        }

        /// <summary>
        /// Stops the pose animation before forcing the T-pose, then adds a VRBoneRenderer if there
        /// is none; ExitTpose removes it again.
        /// </summary>
        public void ShowTpose()
        {
            GameObject role = ctrls[ItemType.Avator].GetResObject();
            CrossAnimPlayerDriver driver = role.GetComponent<CrossAnimPlayerDriver>();
            driver.StopAnim();

            Util.EnforceTPose(role.GetComponent<Animator>(), false);
            Util.AddMissingComponent<VRBoneRenderer>(role.gameObject);
        }

        public void ExitTpose()
        {
            Object.Destroy(ctrls[ItemType.Avator].GetResObject().GetComponent<VRBoneRenderer>());
            ResItem defaultPose = DictDataManager.Instance.DefaultPose;
            // The default pose is replayed through HomeInstanceCtrl's scene avatar controller
            // rather than through this instance's dictionary.
            HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().PlayRes(defaultPose, ItemType.Anim);
        }

        public void ShowBone()
        {
            Util.AddMissingComponent<VRBoneRenderer>(ctrls[ItemType.Avator].GetResObject().gameObject);
        }

        public void HideBone()
        {
            Object.Destroy(ctrls[ItemType.Avator].GetResObject().GetComponent<VRBoneRenderer>());
        }
    }
}
