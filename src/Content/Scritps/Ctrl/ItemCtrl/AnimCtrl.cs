/*
 * Two controllers animate the avatar object that belongs to their dependency controller. They look
 * that object up again with GetDependency().GetResObject() on every call and never keep it in a
 * field. AvatarEmotionCtrl feeds VMD emotion data to a UnityVMDEmotionPlayer, and when it stops it
 * zeroes every blend shape on the avatar. AvatarPoseCtrl passes the same lifecycle and seek calls
 * to a CrossAnimPlayerDriver. Both follow the BaseCtrl flow: PlayRes picks PlayInner or PlayOut,
 * ImportPlayResData reaches PlayResData, and each play records bindResItem and raises the matching
 * GlobalInteraction change event. If the dependency has no object yet, these methods return early,
 * some of them after logging an error.
 */
using System;
using UnityVMDReader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    /// <summary>
    /// Facial emotion playback for the avatar. It reports no timeline position or length, so both
    /// timeline getters return -1.
    /// </summary>
    public class AvatarEmotionCtrl : BaseCtrl
    {
        /// <summary>
        /// Stops the emotion player only when it has a loaded vmdReader, then resets the face.
        /// Every SkinnedMeshRenderer under the avatar has all its blend shapes set to weight 0;
        /// GetComponentsInChildren skips inactive children by default. A mesh with 52 blend shapes
        /// has indices 0 to 51 cleared. ExitPlay and ResetState run the same steps, so all three
        /// leave the face neutral.
        /// </summary>
        public override void Destroy()
        {
            var root = GetDependency().GetResObject();
            if (root == null)
            {
                return;
            }

            UnityVMDEmotionPlayer player = root.GetComponent<UnityVMDEmotionPlayer>();
            if (player.vmdReader != null)
            {
                player.Stop();
            }

            var allSkinnedMeshRenderers = GetDependency().GetResObject().GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skinMesh in allSkinnedMeshRenderers)
            {
                for (var i = 0; i < skinMesh.sharedMesh.blendShapeCount; i++)
                {
                    skinMesh.SetBlendShapeWeight(i, 0);
                }
            }
        }

        public override void ExitPlay()
        {
            var root = GetDependency().GetResObject();
            if (root == null)
            {
                return;
            }

            UnityVMDEmotionPlayer player = root.GetComponent<UnityVMDEmotionPlayer>();
            if (player.vmdReader != null)
            {
                player.Stop();
            }

            var allSkinnedMeshRenderers = GetDependency().GetResObject().GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skinMesh in allSkinnedMeshRenderers)
            {
                for (var i = 0; i < skinMesh.sharedMesh.blendShapeCount; i++)
                {
                    skinMesh.SetBlendShapeWeight(i, 0);
                }
            }
        }

        /// <summary>
        /// Resumes emotion playback only when the pose driver's WithEmotion() returns false. When
        /// it returns true, this controller leaves the emotion player untouched. The player is also
        /// skipped when no VMD data has been loaded (vmdReader is null).
        /// </summary>
        public override void ContinuePlay()
        {
            var root = GetDependency().GetResObject();
            if (root == null)
            {
                return;
            }

            CrossAnimPlayerDriver crossAnimPlayer = root.GetComponent<CrossAnimPlayerDriver>();
            if (crossAnimPlayer.WithEmotion())
            {
                return;
            }

            UnityVMDEmotionPlayer player = GetDependency().GetResObject().GetComponent<UnityVMDEmotionPlayer>();
            if (player.vmdReader != null)
            {
                player.Play();
            }
        }

        /// <summary>
        /// Uses the same WithEmotion and vmdReader guards as ContinuePlay, but pauses instead of
        /// playing.
        /// </summary>
        public override void PausePlay()
        {
            var root = GetDependency().GetResObject();
            if (root == null)
            {
                return;
            }

            CrossAnimPlayerDriver crossAnimPlayer = root.GetComponent<CrossAnimPlayerDriver>();
            if (crossAnimPlayer.WithEmotion())
            {
                return;
            }

            UnityVMDEmotionPlayer player = GetDependency().GetResObject().GetComponent<UnityVMDEmotionPlayer>();
            if (player.vmdReader != null)
            {
                player.Pause();
            }
        }

        public override void ResetState()
        {
            var root = GetDependency().GetResObject();
            if (root == null)
            {
                return;
            }

            UnityVMDEmotionPlayer play = root.GetComponent<UnityVMDEmotionPlayer>();
            if (play.vmdReader != null)
            {
                play.Stop();
            }

            var allSkinnedMeshRenderers = GetDependency().GetResObject().GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skinMesh in allSkinnedMeshRenderers)
            {
                for (var i = 0; i < skinMesh.sharedMesh.blendShapeCount; i++)
                {
                    skinMesh.SetBlendShapeWeight(i, 0);
                }
            }
        }

        /// <summary>
        /// Applies emotion bytes the caller has already read, under fullResUrl. bindResItem is set
        /// before the root check, so the item counts as bound even when there is no avatar and the
        /// method returns early. In that case onCall, the UI-refresh callback from
        /// ImportPlayResData, is not invoked.
        /// </summary>
        protected override void PlayResData(byte[] datas, ResItem resItem, Action onCall)
        {
            bindResItem = resItem;
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            UnityVMDEmotionPlayer player = root.GetComponent<UnityVMDEmotionPlayer>();
            player.PlayEmotionData(resItem.fullResUrl, datas);
            GlobalInteraction.OnAvatorEmotionChange(resItem, itemType);
            onCall.Invoke();
        }

        protected override void PlayInner(ResItem resItem)
        {
            bindResItem = resItem;
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            // An inner item whose resUrl ends in .vmd is read as a TextAsset from Resources at
            // that path. Any other inner item stops the emotion player instead, and the change
            // event still fires.
            if (resItem.resUrl.EndsWith(".vmd"))
            {
                var unityVmdFile = Resources.Load<TextAsset>(resItem.resUrl); //加载VMD数据
                UnityVMDEmotionPlayer player = root.GetComponent<UnityVMDEmotionPlayer>();
                player.PlayEmotionData(resItem.resUrl, unityVmdFile.bytes);
            }
            else
            {
                UnityVMDEmotionPlayer player = root.GetComponent<UnityVMDEmotionPlayer>();
                player.Stop();
            }

            GlobalInteraction.OnAvatorEmotionChange(resItem, itemType);
        }

        protected override void PlayOut(ResItem resItem)
        {
            bindResItem = resItem;
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            UnityVMDEmotionPlayer player = root.GetComponent<UnityVMDEmotionPlayer>();
            // External items pass the full URL with null data, unlike PlayResData, which supplies
            // bytes already in hand.
            player.PlayEmotionData(resItem.fullResUrl, null);
            GlobalInteraction.OnAvatorEmotionChange(resItem, itemType);
        }

        public override void ForwardBack(int addFrame)
        {
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            root.GetComponent<UnityVMDEmotionPlayer>().ForwardBack(addFrame);
        }

        public override void JumpToPercent(float percent)
        {
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            root.GetComponent<UnityVMDEmotionPlayer>().JumpToPercent(percent);
        }

        public override int GetCurrentPlayTimeFrame()
        {
            // Returns -1 whether or not an emotion is playing, so callers cannot read an emotion
            // position.
            return -1;
        }

        public override int GetResTimeFrame()
        {
            return -1;
        }

        /// <summary>
        /// Plays the selected emotion at once. Unlike the camera, music and scene controllers, it
        /// saves nothing to the app project data.
        /// </summary>
        public override void OnSelectItem(ResItem itemPreviewResItem)
        {
            PlayRes(itemPreviewResItem);
        }


        public override ItemType itemType => ItemType.Emotion;

        /// <summary>
        /// The dependency must be the controller whose GetResObject() is the avatar root carrying
        /// UnityVMDEmotionPlayer and CrossAnimPlayerDriver; SceneAvatarCtrl passes its avatar
        /// controller.
        /// </summary>
        public AvatarEmotionCtrl(BaseCtrl dependency) : base(dependency)
        {
        }
    }

    /// <summary>
    /// Body motion for the avatar through its CrossAnimPlayerDriver. Inner items play as Unity
    /// animations, external and imported items play as VMD pose data, and ResetState returns the
    /// avatar to the DictDataManager default pose.
    /// </summary>
    public class AvatarPoseCtrl : BaseCtrl
    {
        /// <summary>
        /// Only stops the driver's animation; unlike ResetState, it does not restore the default
        /// pose.
        /// </summary>
        public override void Destroy()
        {
            if (GetDependency().GetResObject() == null)
            {
                return;
            }

            CrossAnimPlayerDriver driver = GetDependency().GetResObject().GetComponent<CrossAnimPlayerDriver>();
            driver.StopAnim();
        }

        public override void ExitPlay()
        {
            if (GetDependency().GetResObject() == null)
            {
                return;
            }

            ResItem defaultPose = DictDataManager.Instance.DefaultPose;
            CrossAnimPlayerDriver driver = GetDependency().GetResObject().GetComponent<CrossAnimPlayerDriver>();
            driver.StopAnim();
        }

        public override void ContinuePlay()
        {
            if (GetDependency().GetResObject() == null)
            {
                return;
            }

            CrossAnimPlayerDriver driver = GetDependency().GetResObject().GetComponent<CrossAnimPlayerDriver>();
            driver.ContinuePlay();
        }

        public override void PausePlay()
        {
            if (GetDependency().GetResObject() == null)
            {
                return;
            }

            CrossAnimPlayerDriver driver = GetDependency().GetResObject().GetComponent<CrossAnimPlayerDriver>();
            driver.PausePlay();
        }

        /// <summary>
        /// Plays the default pose item straight through the driver, without updating bindResItem or
        /// raising the pose change event.
        /// </summary>
        public override void ResetState()
        {
            if (GetDependency().GetResObject() == null)
            {
                return;
            }

            ResItem defaultPose = DictDataManager.Instance.DefaultPose;
            CrossAnimPlayerDriver driver = GetDependency().GetResObject().GetComponent<CrossAnimPlayerDriver>();
            driver.PlayUnityAnim(defaultPose);
        }

        protected override void PlayResData(byte[] datas, ResItem resItem, Action onCall)
        {
            bindResItem = resItem;
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            CrossAnimPlayerDriver driver = root.GetComponent<CrossAnimPlayerDriver>();
            // Imported bytes are played as VMD pose data under fullResUrl. onCall runs after the
            // change event has been raised.
            driver.PlayPoseVMDData(resItem.fullResUrl, datas);
            GlobalInteraction.OnAvatorPoseChange(resItem, itemType);
            onCall.Invoke();
        }

        protected override void PlayInner(ResItem resItem)
        {
            bindResItem = resItem;
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            CrossAnimPlayerDriver driver = root.GetComponent<CrossAnimPlayerDriver>();
            // Inner pose items go through PlayUnityAnim rather than the VMD path.
            driver.PlayUnityAnim(resItem);
            GlobalInteraction.OnAvatorPoseChange(resItem, itemType);
        }

        protected override void PlayOut(ResItem resItem)
        {
            bindResItem = resItem;
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            CrossAnimPlayerDriver driver = root.GetComponent<CrossAnimPlayerDriver>();
            // External items pass only the full URL, with null data.
            driver.PlayPoseVMDData(resItem.fullResUrl, null);
            GlobalInteraction.OnAvatorPoseChange(resItem, itemType);
        }

        public override void ForwardBack(int addFrame)
        {
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            root.GetComponent<CrossAnimPlayerDriver>().ForwardBack(addFrame);
        }

        public override void JumpToPercent(float percent)
        {
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return;
            }

            root.GetComponent<CrossAnimPlayerDriver>().JumpToPercent(percent);
        }

        /// <summary>
        /// Returns the driver's current frame, or -1 when the avatar has no object. SceneAvatarCtrl
        /// reports this value, together with GetResTimeFrame, as the timeline of the whole avatar.
        /// </summary>
        public override int GetCurrentPlayTimeFrame()
        {
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return -1;
            }

            return root.GetComponent<CrossAnimPlayerDriver>().GetCurrentPlayFrame();
        }

        public override int GetResTimeFrame()
        {
            GameObject root = GetDependency().GetResObject();
            if (root == null)
            {
                Debug.LogError("not dep root");
                return -1;
            }

            return root.GetComponent<CrossAnimPlayerDriver>().GetMotionTimeLength();
        }

        public override void OnSelectItem(ResItem itemPreviewResItem)
        {
            // Plays the chosen pose at once without saving the choice.
            PlayRes(itemPreviewResItem);
        }


        public override ItemType itemType => ItemType.Anim;

        public AvatarPoseCtrl(BaseCtrl dependency) : base(dependency)
        {
        }
    }
}
