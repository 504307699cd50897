/*
 * Prepares a model for mesh combining by giving each material its own skinned mesh renderer. Init
 * splits renderers that have several submeshes. It fills SkinnedMeshRenderers and Materials as
 * parallel arrays, which GetSMRs and GetSubGetMaterial return. PreProcessCombineMesh resets the
 * transform and forces a T-pose before combining; PostProcessCombineMesh does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Content.Scritps
{
    public class VRMLogicInstance : MonoBehaviour
    {
        public SkinnedMeshRenderer[] SkinnedMeshRenderers;
        public Material[] Materials;

        public void Init()
        {
            List<SkinnedMeshRenderer> finalSMRs = new List<SkinnedMeshRenderer>();
            SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();
            List<Material> finalMaterials = new List<Material>();
            foreach (var skinnedMeshRenderer in smrs)
            {
                // Renderers with a single submesh are kept as they are; only renderers with
                // several submeshes go through optimizing and splitting.
                if (skinnedMeshRenderer.sharedMesh.subMeshCount > 1)
                {
                    //解决调度异常
                    if (MeshSplitUtil.HasSubMeshSameMaterial(skinnedMeshRenderer))
                    {
                        // This step may lower the submesh count, which is why the count is checked
                        // again below.
                        MeshSplitUtil.OptimizeSkinnedMeshRenderer(skinnedMeshRenderer);
                    }

                    if (skinnedMeshRenderer.sharedMesh.subMeshCount > 1)
                    {
                        // Piece i is paired with sharedMaterials[i], and each new renderer keeps
                        // the original parent, root bone and bone array, so it follows the same
                        // skeleton.
                        var finalMeshs = MeshSplitUtil.SplitMeshBySubmeshes(skinnedMeshRenderer.sharedMesh);
                        for (int i = 0; i < finalMeshs.Length; i++)
                        {
                            var material = skinnedMeshRenderer.sharedMaterials[i];

                            var smr = Util.CreateSMRByMesh(skinnedMeshRenderer.sharedMaterials[i], finalMeshs[i],
                                skinnedMeshRenderer.transform.parent,
                                skinnedMeshRenderer.rootBone, skinnedMeshRenderer.bones);
                            material.name = CorrectMaterialName(material.name);
                            // The cleaned name is prefixed with the material's index in the final
                            // arrays. For example, the third material overall, named "Body
                            // (Instance)", becomes "2_Body", and the renderer and mesh take that
                            // name too. This renames the shared material itself.
                            material.name = finalMaterials.Count + "_" + material.name;
                            smr.name = material.name;
                            smr.sharedMesh.name = material.name;

                            finalSMRs.Add(smr);
                            finalMaterials.Add(material);

                            smr.updateWhenOffscreen = true;
                        }

                        // The original renderer's object is destroyed at once, since its split
                        // pieces replace it.
                        DestroyImmediate(skinnedMeshRenderer.gameObject);
                    }
                    else
                    {
                        // Every kept renderer updates while offscreen, so its bounds follow the
                        // animated pose.
                        skinnedMeshRenderer.updateWhenOffscreen = true;
                        finalSMRs.Add(skinnedMeshRenderer);
                        finalMaterials.Add(skinnedMeshRenderer.sharedMaterial);
                    }
                }
                else
                {
                    skinnedMeshRenderer.updateWhenOffscreen = true;
                    finalSMRs.Add(skinnedMeshRenderer);
                    finalMaterials.Add(skinnedMeshRenderer.sharedMaterial);
                }
            }

            SkinnedMeshRenderers = finalSMRs.ToArray();
            Materials = finalMaterials.ToArray();
        }

        /// <summary>
        /// Removes two fixed prefixes, the "(Instance)" text Unity adds to instantiated materials,
        /// and all spaces.
        /// </summary>
        private string CorrectMaterialName(string materialName)
        {
            materialName = materialName.Replace("N00_000_00_", "");
            materialName = materialName.Replace("(Instance)", "");
            materialName = materialName.Replace(" ", "");
            materialName = materialName.Replace("N00_000_", "");
            return materialName;
        }

        public Material[] GetSubGetMaterial()
        {
            return Materials;
        }


        public SkinnedMeshRenderer[] GetSMRs()
        {
            return SkinnedMeshRenderers;
        }

        public async Task PostProcessCombineMesh()
        {
        }

        public void PreProcessCombineMesh()
        {
            Util.ResetTrans(transform);
            Util.EnforceTPose(GetComponent<Animator>(), false);
        }
    }
}
