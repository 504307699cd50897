using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityVMDReader;

namespace Content.Scritps
{
    /// <summary>
    /// Sits on every loaded avatar. Plays built-in Unity animations through the Animator and VMD
    /// motions through UnityVMDPlayer; a motion that also holds face key frames drives the
    /// UnityVMDEmotionPlayer as well. Keeps the avatar's own renderers apart from the skin parts
    /// bound onto it, and hands the mesh work to VRMLogicInstance or TriModelLogicInstance.
    /// </summary>
    public class CrossAnimPlayerDriver : MonoBehaviour
    {
        /// <summary>
        /// Renderers bound from one skin part, and the pooled part they came from.
        /// </summary>
        public class CustomSkinPart
        {
            public string resUrl;
            public List<SkinnedMeshRenderer> smrs;
            public GameObject pool;
        }

        private readonly List<CustomSkinPart> customSmrs = new List<CustomSkinPart>();
        private bool playingVMD;
        private bool withEmotion;

        // Only for models without a logic instance (PMX): the renderers and materials found
        // before any skin part was bound.
        private SkinnedMeshRenderer[] selfSmrs;
        private Material[] selfMaterials;

        /// <summary>
        /// A copy, so the caller may remove parts while going through it.
        /// </summary>
        public List<CustomSkinPart> CustomSmrs => new List<CustomSkinPart>(customSmrs);

        #region 动作

        /// <summary>
        /// Built-in items are Unity animation clips played through BaseAnimController; any other
        /// item is played as a VMD file.
        /// </summary>
        public void PlayUnityAnim(ResItem resItem)
        {
            if (resItem == null)
            {
                return;
            }

            if (!resItem.isInner)
            {
                PlayPoseVMDData(resItem.fullResUrl, null);
                return;
            }

            StopAnim();
            playingVMD = false;
            var animator = GetComponent<Animator>();
            if (animator == null)
            {
                Debug.LogError(name + " has no animator");
                return;
            }

            AnimationClip clip;
            if (!GlobalResManager.Instance.cacheAnimName.TryGetValue(resItem.resUrl, out clip))
            {
                clip = Resources.Load<AnimationClip>(resItem.resUrl);
                if (clip == null)
                {
                    Debug.LogError("anim not found: " + resItem.resUrl);
                    return;
                }
                GlobalResManager.Instance.cacheAnimName[resItem.resUrl] = clip;
            }

            if (!(animator.runtimeAnimatorController is AnimatorOverrideController))
            {
                var baseController = Resources.Load<RuntimeAnimatorController>("BaseAnimController");
                animator.runtimeAnimatorController = new AnimatorOverrideController(baseController);
            }

            animator.enabled = true;
            animator.Play(clip.name);
        }

        /// <summary>
        /// Without bytes the file at path is read. The first motion starts from the T-pose, which
        /// is the rest pose the VMD key frames are applied over.
        /// </summary>
        public void PlayPoseVMDData(string path, byte[] bytes)
        {
            var animator = GetComponent<Animator>();
            var player = GetComponent<UnityVMDPlayer>();
            if (player == null)
            {
                Util.EnforceTPose(animator, false);
                player = gameObject.AddComponent<UnityVMDPlayer>();
            }

            if (animator != null)
            {
                animator.enabled = true;
            }

            player.animator = animator;
            player.PlayMotionData(path, bytes);
            playingVMD = true;

            bool hadEmotion = withEmotion;
            withEmotion = player.vmdReader.RawVMD.FaceKeyFrames.Count > 0;
            var emotionPlayer = GetComponent<UnityVMDEmotionPlayer>();
            if (withEmotion)
            {
                if (emotionPlayer == null)
                {
                    emotionPlayer = gameObject.AddComponent<UnityVMDEmotionPlayer>();
                }
                emotionPlayer.PlayEmotionData(path, bytes);
            }
            else if (hadEmotion && emotionPlayer != null && emotionPlayer.vmdReader != null)
            {
                emotionPlayer.Stop();
            }
        }

        public void StopAnim()
        {
            var player = GetComponent<UnityVMDPlayer>();
            if (player != null && player.vmdReader != null)
            {
                player.Stop();
            }

            if (withEmotion)
            {
                var emotionPlayer = GetComponent<UnityVMDEmotionPlayer>();
                if (emotionPlayer != null && emotionPlayer.vmdReader != null)
                {
                    emotionPlayer.Stop();
                }
                withEmotion = false;
            }
        }

        /// <summary>
        /// Pausing and resuming also take the face along when the motion drives it, since the
        /// expression control leaves it alone then.
        /// </summary>
        public void PausePlay()
        {
            if (!playingVMD)
            {
                var animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.enabled = false;
                }
                return;
            }

            GetComponent<UnityVMDPlayer>().Pause();
            if (withEmotion)
            {
                GetComponent<UnityVMDEmotionPlayer>().Pause();
            }
        }

        public void ContinuePlay()
        {
            if (!playingVMD)
            {
                var animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.enabled = true;
                }
                return;
            }

            GetComponent<UnityVMDPlayer>().Play();
            if (withEmotion)
            {
                GetComponent<UnityVMDEmotionPlayer>().Play();
            }
        }

        /// <summary>
        /// Steps only the motion: the expression control steps the emotion player itself.
        /// </summary>
        public void ForwardBack(int addFrame)
        {
            if (playingVMD)
            {
                GetComponent<UnityVMDPlayer>().ForwardBack(addFrame);
            }
        }

        public void JumpToPercent(float percent)
        {
            if (playingVMD)
            {
                GetComponent<UnityVMDPlayer>().JumpToPercent(percent);
            }
        }

        /// <summary>
        /// -1 while a Unity animation (no timeline) plays.
        /// </summary>
        public int GetCurrentPlayFrame()
        {
            return playingVMD ? GetComponent<UnityVMDPlayer>().GetMotionFrame() : -1;
        }

        public int GetMotionTimeLength()
        {
            return playingVMD ? GetComponent<UnityVMDPlayer>().GetMotionTimeLength() : -1;
        }

        /// <summary>
        /// True when the playing motion holds face key frames and so drives the expression.
        /// </summary>
        public bool WithEmotion()
        {
            return withEmotion;
        }

        #endregion

        #region 皮肤

        /// <summary>
        /// Shows or hides every renderer of the avatar's own.
        /// </summary>
        public void EnableSelfSkinParts(bool enable)
        {
            foreach (var smr in GetSkinBySelf())
            {
                if (smr != null)
                {
                    smr.enabled = enable;
                }
            }
        }

        /// <summary>
        /// Hides the avatar's own renderers of that name.
        /// </summary>
        public void DisableSelfSkinPart(string smrName)
        {
            foreach (var smr in GetSkinBySelf())
            {
                if (smr != null && smr.name == smrName)
                {
                    smr.enabled = false;
                }
            }
        }

        public bool HasCustomSkinPart(string resUrl)
        {
            return customSmrs.Exists(part => part.resUrl == resUrl);
        }

        /// <summary>
        /// Records the renderers bound from a skin part under its resUrl; binding the same resUrl
        /// again replaces the record.
        /// </summary>
        public void AddCustomSkinPart(List<SkinnedMeshRenderer> smrs, string resUrl, GameObject pool)
        {
            GetSkinBySelf();
            customSmrs.RemoveAll(part => part.resUrl == resUrl);
            customSmrs.Add(new CustomSkinPart { resUrl = resUrl, smrs = smrs, pool = pool });
        }

        /// <summary>
        /// Forgets the part and gives back its renderers and pooled source; null when nothing is
        /// recorded under key.
        /// </summary>
        public List<SkinnedMeshRenderer> RemoveCustomSkinPart(string key, out GameObject pool)
        {
            var part = customSmrs.Find(p => p.resUrl == key);
            if (part == null)
            {
                pool = null;
                return null;
            }

            customSmrs.Remove(part);
            pool = part.pool;
            return part.smrs;
        }

        #endregion

        #region 网格

        public void PreProcessCombineMesh()
        {
            var vrm = GetComponent<VRMLogicInstance>();
            var tri = GetComponent<TriModelLogicInstance>();
            if (vrm != null)
            {
                vrm.PreProcessCombineMesh();
            }
            else if (tri != null)
            {
                tri.PreProcessCombineMesh();
            }
            else
            {
                Util.ResetTrans(transform);
                Util.EnforceTPose(GetComponent<Animator>(), false);
            }
        }

        public async Task PostProcessCombineMesh()
        {
            var vrm = GetComponent<VRMLogicInstance>();
            var tri = GetComponent<TriModelLogicInstance>();
            if (vrm != null)
            {
                await vrm.PostProcessCombineMesh();
            }
            else if (tri != null)
            {
                await tri.PostProcessCombineMesh();
            }
        }

        public bool IsVRM()
        {
            return GetComponent<VRMLogicInstance>() != null;
        }

        /// <summary>
        /// The avatar's own renderers; GetSubGetMaterials()[i] is the material of renderer i.
        /// </summary>
        public SkinnedMeshRenderer[] GetSkinBySelf()
        {
            var vrm = GetComponent<VRMLogicInstance>();
            if (vrm != null)
            {
                return vrm.GetSMRs();
            }

            var tri = GetComponent<TriModelLogicInstance>();
            if (tri != null)
            {
                return tri.GetSMRs();
            }

            CollectSelf();
            return selfSmrs;
        }

        public Material[] GetSubGetMaterials()
        {
            var vrm = GetComponent<VRMLogicInstance>();
            if (vrm != null)
            {
                return vrm.GetSubGetMaterial();
            }

            var tri = GetComponent<TriModelLogicInstance>();
            if (tri != null)
            {
                return tri.GetSubGetMaterial();
            }

            CollectSelf();
            return selfMaterials;
        }

        private void CollectSelf()
        {
            if (selfSmrs != null)
            {
                return;
            }

            var bound = new HashSet<SkinnedMeshRenderer>();
            foreach (var part in customSmrs)
            {
                bound.UnionWith(part.smrs);
            }

            var smrs = new List<SkinnedMeshRenderer>();
            foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (!bound.Contains(smr))
                {
                    smrs.Add(smr);
                }
            }

            selfSmrs = smrs.ToArray();
            selfMaterials = new Material[selfSmrs.Length];
            for (int i = 0; i < selfSmrs.Length; i++)
            {
                selfMaterials[i] = selfSmrs[i].sharedMaterial;
            }
        }

        #endregion
    }
}
