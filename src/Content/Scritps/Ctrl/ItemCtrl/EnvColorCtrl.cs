/*
 * Sets the scene skybox from a Material in Resources and keeps the choice in the current app's
 * project data. Playback, seeking and timeline calls are not supported and throw
 * NotSupportedException.
 */
using System;
using UnityEngine;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    public class EnvColorCtrl : BaseCtrl
    {
        public EnvColorCtrl(BaseCtrl dependency = null) : base(dependency)
        {
            // Creates an empty "env" GameObject as the root, which Destroy removes.
            ctrlRoot = new GameObject("env");
        }

        public override void OnSelectItem(ResItem itemPreviewResItem)
        {
            // Because PlayOut throws, only items with isInner set can be selected without an
            // exception.
            PlayRes(itemPreviewResItem);
            DictDataManager.Instance.GetCurApp().envColorResItem = itemPreviewResItem;
            DictDataManager.Instance.SaveAppProjectData();
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(ctrlRoot); //销毁ctrl
        }

        public override void ExitPlay()
        {
            throw new NotSupportedException();
        }

        public override void ContinuePlay()
        {
            throw new NotSupportedException();
        }

        public override void PausePlay()
        {
            throw new NotSupportedException();
        }

        public override void ResetState()
        {
            throw new NotSupportedException();
        }

        protected override void PlayResData(byte[] datas, ResItem resItem, Action onCall)
        {
            throw new NotSupportedException();
        }

        protected override void PlayInner(ResItem resItem)
        {
            // Loads the material from Resources by resUrl and assigns it directly. bindResItem is
            // never set here, so GetBindResItem stays null for this controller.
            RenderSettings.skybox = Resources.Load<Material>(resItem.resUrl);
        }

        protected override void PlayOut(ResItem resItem)
        {
            throw new NotSupportedException();
        }

        public override void ForwardBack(int addFrame)
        {
            throw new NotSupportedException();
        }

        public override void JumpToPercent(float percent)
        {
            throw new NotSupportedException();
        }

        public override int GetCurrentPlayTimeFrame()
        {
            throw new NotSupportedException();
        }

        public override int GetResTimeFrame()
        {
            throw new NotSupportedException();
        }

        public override ItemType itemType => ItemType.EnvColor;
    }
}
