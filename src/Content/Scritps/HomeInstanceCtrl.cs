/*
 * Owns the single avatar shown on the home screen. CreateHomeAvatar builds an empty controller and
 * parents its avatar root under VRMInstanceCtrl's AvatarRoot. LoadHomeAvatar then fills it with
 * the current app's first avatar and the default pose, and DestroyHomeAvatar tears it down so it
 * can be created again.
 */
using Content.Scritps.Ctrl.ItemCtrl;
using Content.Scritps.Model;
using UnityEngine;

namespace Content.Scritps
{
    public class HomeInstanceCtrl
    {
        static HomeInstanceCtrl _instance;

        public static HomeInstanceCtrl Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HomeInstanceCtrl();
                }

                return _instance;
            }
        }

        private SceneAvatarCtrl  curObject = null;

        public void DestroyHomeAvatar()
        {
            // Does nothing when no avatar exists, and clears the field so CreateHomeAvatar can run
            // again.
            if (curObject != null)
            {
                curObject.Destroy();
                curObject = null;
            }
        }

        public void CreateHomeAvatar()
        {
            // A second create without a destroy in between is logged and ignored, and the existing
            // avatar is kept.
            if (curObject != null)
            {
                Debug.LogError("不能再次创建 home avatar");
                return;
            }

            curObject =  new SceneAvatarCtrl();
            var obj = curObject.GetCtrl(ItemType.Avator).GetCtrlRoot();
            obj.transform.SetParent(VRMInstanceCtrl.Instance.AvatarRoot.transform);
            Util.ResetTrans(obj.transform);
        }

        /// <summary>
        /// home scene 加载模型并播放默认动作
        /// </summary>
        public void LoadHomeAvatar()
        {
            // CreateHomeAvatar must run first, since curObject is used unchecked, and avatarDatas
            // needs at least one entry; only entry 0 is shown.
            var sceneAvatarData = DictDataManager.Instance.GetCurApp().avatarDatas[0];
            curObject.PlayRes(sceneAvatarData.avatar, ItemType.Avator);
            
            var resItem = DictDataManager.Instance.DefaultPose;
            curObject.PlayRes(resItem, ItemType.Anim);
        }

        public SceneAvatarCtrl GetSceneAvatarCtrl()
        {
            return curObject;
        }
    }
}
