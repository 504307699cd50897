/*
 * Splits a SkinnedMeshRenderer into one renderer per submesh when splitMesh is ticked in the
 * inspector. The next Update splits the shared mesh through MeshSplitUtil, then builds a new
 * renderer for each piece under the same parent. Each new renderer reuses the source's root bone
 * and bone array.
 */
using Content.Scritps;
using UnityEngine;

namespace Content.Test
{
    public class ReNameAndSplitMesh : MonoBehaviour
    {
        public SkinnedMeshRenderer skinnedMeshRenderer;
        public bool splitMesh;

        private void Update()
        {
            if (splitMesh) {
                // The flag is cleared first, so each tick of the box triggers exactly one split.
                splitMesh = false;
                var subMeshes = MeshSplitUtil.SplitMeshBySubmeshes(skinnedMeshRenderer.sharedMesh);
                for (var index = 0; index < subMeshes.Length; index++) {
                    // Submesh i is paired with sharedMaterials[i], so the material array must have
                    // at least as many entries as there are submeshes.
                    var mesh = subMeshes[index];
                    //新的skinnedMeshRenderer
                    Util.CreateSMRByMesh(
                            skinnedMeshRenderer.sharedMaterials[index], mesh,
                            skinnedMeshRenderer.transform.parent,
                            skinnedMeshRenderer.rootBone,
                            skinnedMeshRenderer.bones
                    );
                }
            }
        }
    }
}
