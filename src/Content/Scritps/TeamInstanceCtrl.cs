/*
 * Keeps the list of avatars built for the current app and drives them as a group.
 * CreateTeamAvatars builds one controller per entry in avatarDatas, loads its model and the
 * default pose, and parents it into the next free scene slot. EnterStagePlay later matches entries
 * to controllers by index to apply pose and emotion, ExitStagePlay resets each controller, and
 * DeleteTeamAvatars destroys every controller and empties the list.
 */
using Content.Scritps.Ctrl.ItemCtrl;
using Content.Scritps.Model;
using System.Collections.Generic;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// 团队场景管理器，用来管理所有创建的剧本角色。
    /// </summary>
    public class TeamInstanceCtrl
    {
        static TeamInstanceCtrl _Instance;
        public static TeamInstanceCtrl Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new TeamInstanceCtrl();
                }

                return _Instance;
            }
        }


        private List<SceneAvatarCtrl> _sceneAvatarCtrls = new List<SceneAvatarCtrl>();



        /// <summary>
        /// 需要返回缓存，而不是每次读取新的。
        /// </summary>
        /// <returns></returns>
        public List<SceneAvatarCtrl> GetSceneAvatarCtrls()
        {
            // The live list itself is returned, so callers see later additions and the Clear in
            // DeleteTeamAvatars, and any change a caller makes alters this manager's list.
            return _sceneAvatarCtrls;
        }


        /// <summary>
        /// 创建团队的所有模型,需数据请求正常
        /// </summary>
        public void CreateTeamAvatars()
        {
            // Calling this again without DeleteTeamAvatars appends a second set, which takes the
            // next slots.
            foreach (var avatarData in DictDataManager.Instance.GetCurApp().avatarDatas)
            {
                CreateSceneAvatar(avatarData);
            }
        }

        /// <summary>
        /// 销毁团队的所有模型
        /// </summary>
        public void DeleteTeamAvatars()
        {
            foreach (var sceneAvatarCtrl in _sceneAvatarCtrls)
            {
                sceneAvatarCtrl.Destroy();
            }

            _sceneAvatarCtrls.Clear();
        }

        /// <summary>
        /// 根据数据创建一个场景角色
        /// </summary>
        /// <param name="sceneAvatarData"></param>
        private void CreateSceneAvatar(SceneAvatarData sceneAvatarData)
        {
            var ctrl = new SceneAvatarCtrl();
            
            var resItem = DictDataManager.Instance.DefaultPose;
            ctrl.PlayRes(sceneAvatarData.avatar, ItemType.Avator);
            ctrl.PlayRes(resItem, ItemType.Anim);

            var obj = ctrl.GetCtrl(ItemType.Avator).GetCtrlRoot();
            // The slot index is the list count before Add, so the third avatar created goes under
            // SceneRootAvatarNodes[2]; there must be at least as many slot nodes as avatars.
            // Passing false keeps the local transform values instead of the world position.
            obj.transform.SetParent(VRMInstanceCtrl.Instance.SceneRootAvatarNodes[_sceneAvatarCtrls.Count].transform, false);
            Util.ResetTrans(obj.transform);

            // Added only after parenting, so the Count used above still pointed at this avatar's
            // slot.
            _sceneAvatarCtrls.Add(ctrl);
        }



        /// <summary>
        /// 进入舞台模式
        /// </summary>
        public void EnterStagePlay()
        {
            //-----------根据数据绑定动作和表情------
            for (int i = 0; i < DictDataManager.Instance.GetCurApp().avatarDatas.Count; i++)
            {
                // Entry i is paired with controller i, which holds only when the controllers were
                // built from this same list in the same order.
                var sceneAvatarData = DictDataManager.Instance.GetCurApp().avatarDatas[i];
                var sceneAvatarCtrl = _sceneAvatarCtrls[i];
                
                sceneAvatarCtrl.PlayRes(sceneAvatarData.pose, ItemType.Anim);
                
                // The emotion item is played only when the avatar's CrossAnimPlayerDriver reports
                // false from WithEmotion, so the avatar object must carry that component.
                if(!sceneAvatarCtrl.GetCtrl(ItemType.Avator).GetResObject().GetComponent<CrossAnimPlayerDriver>().WithEmotion())
                {
                    sceneAvatarCtrl.PlayRes(sceneAvatarData.emotion, ItemType.Emotion);
                }
            }
        }


        public void PlayDefaultAnim()
        {
            var resItem = DictDataManager.Instance.DefaultPose;
            
            // Loops over the count of avatarDatas, not of the controllers, so the two must have
            // the same length.
            for (int i = 0; i < DictDataManager.Instance.GetCurApp().avatarDatas.Count; i++)
            {
                _sceneAvatarCtrls[i].PlayRes(resItem, ItemType.Anim);
            }
        }


        /// <summary>
        /// 退出舞台模式
        /// </summary>
        public void ExitStagePlay()
        {
            foreach (var sceneAvatarCtrl in Instance.GetSceneAvatarCtrls())
            {
                sceneAvatarCtrl.ResetState();
            }
        }
    }
}
