/*
 * Common contract for item controllers. Each one applies one kind of resource, named by itemType,
 * and supports play, pause, resume, reset, seek and destroy.
 */
using System;
using UnityEngine;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    public abstract class BaseCtrl
    {
        /// <summary>
        /// Container object, created only by controllers that need one (scene and environment).
        /// </summary>
        protected GameObject ctrlRoot;
        /// <summary>
        /// Object this controller drives. Dependent controllers read their dependency's object
        /// instead of setting their own.
        /// </summary>
        protected GameObject resObject;
        /// <summary>
        /// Last item the controller was asked to play, set inside the subclasses' play methods.
        /// </summary>
        protected ResItem bindResItem;
        protected BaseCtrl dependency;

        public ResItem GetBindResItem()
        {
            return bindResItem;
        }

        public UnityEngine.GameObject GetCtrlRoot()
        {
            return ctrlRoot;
        }

        public UnityEngine.GameObject GetResObject()
        {
            return resObject;
        }

        protected BaseCtrl GetDependency()
        {
            return dependency;
        }

        public BaseCtrl(BaseCtrl dependency)
        {
            this.dependency = dependency;
        }

        public abstract void OnSelectItem(ResItem itemPreviewResItem);

        public abstract void Destroy();
        public abstract void ExitPlay();
        public abstract void ContinuePlay();
        public abstract void PausePlay();
        public abstract void ResetState();
        protected abstract void PlayResData(byte[] datas, ResItem resItem, Action onCall);

        /// <summary>
        /// Plays bytes the caller already holds. Once a subclass has applied them and invoked
        /// onCall, FreshPreviewItemUIEvent is fired.
        /// </summary>
        public void ImportPlayResData(byte[] datas, ResItem resItem)
        {
            PlayResData(datas, resItem, () => { GlobalInteraction.Invoke(GlobalInteractionMessageId.FreshPreviewItemUIEvent, null); });
        }


        /// <summary>
        /// Routes on resItem.isInner: built-in items go to PlayInner, all others to PlayOut.
        /// </summary>
        public void PlayRes(ResItem resItem)
        {
            if (resItem.isInner)
            {
                PlayInner(resItem);
            }
            else
            {
                PlayOut(resItem);
            }
        }

        protected abstract void PlayInner(ResItem resItem);

        protected abstract void PlayOut(ResItem resItem);

        public abstract void ForwardBack(int addFrame);
        public abstract void JumpToPercent(float percent);
        public abstract int GetCurrentPlayTimeFrame();
        public abstract int GetResTimeFrame();


        /// <summary>
        /// The collider hooks do nothing unless overridden, and SceneCtrl is the one controller
        /// here that overrides them.
        /// </summary>
        public virtual void BindCollider()
        {
        }

        public virtual void RemoveCollider()
        {
        }

        public abstract ItemType itemType { get; }
    }
}
