using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Sets an MMD morph by name on every skinned mesh of the avatar that has it; 0..1 maps to the
    /// blend shape's 0..100.
    /// </summary>
    public class UnityMorphAPI
    {
        private readonly SkinnedMeshRenderer[] _renderers;

        public UnityMorphAPI(Transform avatarRoot)
        {
            _renderers = avatarRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        }

        public void Morph(string mmdName, float value)
        {
            foreach (var smr in _renderers)
            {
                var index = smr.sharedMesh == null ? -1 : smr.sharedMesh.GetBlendShapeIndex(mmdName);
                if (index >= 0)
                {
                    smr.SetBlendShapeWeight(index, Mathf.Clamp01(value) * 100f);
                }
            }
        }
    }
}
