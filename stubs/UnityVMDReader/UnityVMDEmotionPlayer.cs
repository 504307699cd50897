// Stand-in for UnityVMDReader: UnityVMDEmotionPlayer, which applies a VMD's morph key frames to the blend shapes of the
// same name on the SkinnedMeshRenderers under its object.
using System.Collections.Generic;
using UnityEngine;

namespace UnityVMDReader
{
    public class UnityVMDEmotionPlayer : VMDPlayerBase
    {
        private SkinnedMeshRenderer[] renderers = new SkinnedMeshRenderer[0];

        // Without bytes the file at the path is read.
        public void PlayEmotionData(string path, byte[] bytes)
        {
            Load(path, bytes);
        }

        protected override void OnLoad()
        {
            renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        }

        protected override void Apply(float atFrame)
        {
            foreach (var smr in renderers)
            {
                if (smr == null || smr.sharedMesh == null)
                    continue;
                var mesh = smr.sharedMesh;
                for (var i = 0; i < mesh.blendShapeCount; i++)
                {
                    if (vmdReader.SampleMorph(mesh.GetBlendShapeName(i), atFrame, out var weight))
                        smr.SetBlendShapeWeight(i, weight * 100f);
                }
            }
        }
    }
}
