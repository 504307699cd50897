/*
 * Drives the UnityVMDCameraPlayer on the GameObject passed to the constructor. It passes through
 * play, pause, stop, seek and timeline queries, and loads camera motion from Resources, an
 * external URL or supplied bytes. Each play records bindResItem and raises OnCameraPoseChange.
 * Selecting an item also stores it as the current app's camera item and saves the project data.
 */
using System;
using UnityEngine;
using UnityVMDReader;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    public class CameraPoseCtrl : BaseCtrl
    {
        public override void Destroy()
        {
            //do not thing
        }

        /// <summary>
        /// The GameObject must carry a UnityVMDCameraPlayer, because every member looks it up with
        /// GetComponent on each call.
        /// </summary>
        public CameraPoseCtrl(GameObject go, BaseCtrl dependency = null) : base(dependency)
        {
            resObject = go;
        }

        public override void ExitPlay()
        {
            resObject.GetComponent<UnityVMDCameraPlayer>().Stop();
        }

        public override void ContinuePlay()
        {
            resObject.GetComponent<UnityVMDCameraPlayer>().Play();
        }

        public override void PausePlay()
        {
            resObject.GetComponent<UnityVMDCameraPlayer>().Pause();
        }

        /// <summary>
        /// Reset and exit both just stop the player; nothing else is restored.
        /// </summary>
        public override void ResetState()
        {
            resObject.GetComponent<UnityVMDCameraPlayer>().Stop();
        }

        protected override void PlayResData(byte[] datas, ResItem resItem, Action onCall)
        {
            bindResItem = resItem;
            resObject.GetComponent<UnityVMDCameraPlayer>().PlayCameraData(resItem.fullResUrl, datas);
            GlobalInteraction.OnCameraPoseChange(resItem, itemType);
            onCall.Invoke();
        }

        protected override void PlayInner(ResItem resItem)
        {
            bindResItem = resItem;
            // Only inner items ending in .vmd load camera motion, read from Resources by resUrl.
            // Other inner items stop the camera player.
            if (resItem.resUrl.EndsWith(".vmd"))
            {
                var unityVmdFile = Resources.Load<TextAsset>(resItem.resUrl); //加载VMD数据
                resObject.GetComponent<UnityVMDCameraPlayer>().PlayCameraData(resItem.resUrl, unityVmdFile.bytes);
            }
            else
            {
                resObject.GetComponent<UnityVMDCameraPlayer>().Stop();
            }

            GlobalInteraction.OnCameraPoseChange(resItem, itemType);
        }

        protected override void PlayOut(ResItem resItem)
        {
            bindResItem = resItem;
            // External items pass the full URL with null data, while PlayResData supplies the
            // bytes itself.
            resObject.GetComponent<UnityVMDCameraPlayer>().PlayCameraData(resItem.fullResUrl, null);
            GlobalInteraction.OnCameraPoseChange(resItem, itemType);
        }

        public override void ForwardBack(int addFrame)
        {
            resObject.GetComponent<UnityVMDCameraPlayer>().ForwardBack(addFrame);
        }

        public override void JumpToPercent(float percent)
        {
            resObject.GetComponent<UnityVMDCameraPlayer>().JumpToPercent(percent);
        }

        /// <summary>
        /// Unlike the avatar emotion controller, the camera reports a real frame position and
        /// length from its player.
        /// </summary>
        public override int GetCurrentPlayTimeFrame()
        {
            return resObject.GetComponent<UnityVMDCameraPlayer>().GetMotionFrame();
        }

        public override int GetResTimeFrame()
        {
            return resObject.GetComponent<UnityVMDCameraPlayer>().GetMotionTimeLength();
        }

        public override void OnSelectItem(ResItem itemPreviewResItem)
        {
            PlayRes(itemPreviewResItem);
            DictDataManager.Instance.GetCurApp().cameraResItem = itemPreviewResItem;
            DictDataManager.Instance.SaveAppProjectData();
        }

        public override ItemType itemType => ItemType.CameraPose;
    }
}
