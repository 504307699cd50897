/*
 * Caches a model's active skinned mesh renderers and their materials for mesh combining. Once
 * combining is done, PostProcessCombineMesh resets the model's transform and forces a T-pose; the
 * pre-step does nothing.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

namespace Content.Scritps
{
    public class TriModelLogicInstance : MonoBehaviour
    {
        public SkinnedMeshRenderer[] SkinnedMeshRenderers;
        public Material[] Materials;

        public void Init()
        {
            SkinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            // Materials[i] is the sharedMaterial of SkinnedMeshRenderers[i]. Inactive children are
            // skipped, because includeInactive is not passed.
            Materials = new Material[SkinnedMeshRenderers.Length];
            int i = 0;
            foreach (var skinnedMeshRenderer in SkinnedMeshRenderers)
            {
                Materials[i++] = skinnedMeshRenderer.sharedMaterial;
            }
        }

        public SkinnedMeshRenderer[] GetSMRs()
        {
            return SkinnedMeshRenderers;
        }

        public Material[] GetSubGetMaterial()
        {
            return Materials;
        }

        public void PreProcessCombineMesh()
        {
        }

        public async Task PostProcessCombineMesh()
        {
            Util.ResetTrans(transform);
            Util.EnforceTPose(GetComponent<Animator>(), false);
        }
    }
}
