using System.Collections.Generic;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Mesh, renderer, collider and humanoid pose helpers.
    /// </summary>
    public static partial class Util
    {
        // Bone, the child it points at, and the T-pose direction in the avatar's own space.
        // Parents come before children, so a child is turned after its parent has moved it.
        private static readonly (HumanBodyBones bone, HumanBodyBones child, Vector3 dir)[] tPoseBody =
        {
            (HumanBodyBones.Spine, HumanBodyBones.Chest, Vector3.up),
            (HumanBodyBones.Chest, HumanBodyBones.Neck, Vector3.up),
            (HumanBodyBones.UpperChest, HumanBodyBones.Neck, Vector3.up),
            (HumanBodyBones.Neck, HumanBodyBones.Head, Vector3.up),
            (HumanBodyBones.LeftShoulder, HumanBodyBones.LeftUpperArm, Vector3.left),
            (HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, Vector3.left),
            (HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand, Vector3.left),
            (HumanBodyBones.RightShoulder, HumanBodyBones.RightUpperArm, Vector3.right),
            (HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, Vector3.right),
            (HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand, Vector3.right),
            (HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, Vector3.down),
            (HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot, Vector3.down),
            (HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, Vector3.down),
            (HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot, Vector3.down),
        };

        private static readonly (HumanBodyBones bone, HumanBodyBones child, Vector3 dir)[] tPoseFingers =
        {
            (HumanBodyBones.LeftHand, HumanBodyBones.LeftMiddleProximal, Vector3.left),
            (HumanBodyBones.LeftIndexProximal, HumanBodyBones.LeftIndexIntermediate, Vector3.left),
            (HumanBodyBones.LeftIndexIntermediate, HumanBodyBones.LeftIndexDistal, Vector3.left),
            (HumanBodyBones.LeftMiddleProximal, HumanBodyBones.LeftMiddleIntermediate, Vector3.left),
            (HumanBodyBones.LeftMiddleIntermediate, HumanBodyBones.LeftMiddleDistal, Vector3.left),
            (HumanBodyBones.LeftRingProximal, HumanBodyBones.LeftRingIntermediate, Vector3.left),
            (HumanBodyBones.LeftRingIntermediate, HumanBodyBones.LeftRingDistal, Vector3.left),
            (HumanBodyBones.LeftLittleProximal, HumanBodyBones.LeftLittleIntermediate, Vector3.left),
            (HumanBodyBones.LeftLittleIntermediate, HumanBodyBones.LeftLittleDistal, Vector3.left),
            (HumanBodyBones.RightHand, HumanBodyBones.RightMiddleProximal, Vector3.right),
            (HumanBodyBones.RightIndexProximal, HumanBodyBones.RightIndexIntermediate, Vector3.right),
            (HumanBodyBones.RightIndexIntermediate, HumanBodyBones.RightIndexDistal, Vector3.right),
            (HumanBodyBones.RightMiddleProximal, HumanBodyBones.RightMiddleIntermediate, Vector3.right),
            (HumanBodyBones.RightMiddleIntermediate, HumanBodyBones.RightMiddleDistal, Vector3.right),
            (HumanBodyBones.RightRingProximal, HumanBodyBones.RightRingIntermediate, Vector3.right),
            (HumanBodyBones.RightRingIntermediate, HumanBodyBones.RightRingDistal, Vector3.right),
            (HumanBodyBones.RightLittleProximal, HumanBodyBones.RightLittleIntermediate, Vector3.right),
            (HumanBodyBones.RightLittleIntermediate, HumanBodyBones.RightLittleDistal, Vector3.right),
        };

        /// <summary>
        /// Turns the humanoid bones so that the spine and neck point up, the arms straight out to
        /// the sides and the legs straight down, in the avatar's own space. With withFingers the
        /// hands and fingers are straightened along the arms too. Bones the avatar lacks are
        /// skipped; an animator without a humanoid avatar is left as it is.
        /// </summary>
        public static void EnforceTPose(Animator animator, bool withFingers)
        {
            if (animator == null || animator.avatar == null)
            {
                return;
            }

            Quaternion root = animator.transform.rotation;
            foreach (var entry in tPoseBody)
            {
                var child = animator.GetBoneTransform(entry.child);
                // The neck may hang from the upper chest instead of the chest.
                if (entry.bone == HumanBodyBones.Chest && animator.GetBoneTransform(HumanBodyBones.UpperChest) != null)
                {
                    child = animator.GetBoneTransform(HumanBodyBones.UpperChest);
                }
                PointBone(animator.GetBoneTransform(entry.bone), child, root * entry.dir);
            }

            if (!withFingers)
            {
                return;
            }

            foreach (var entry in tPoseFingers)
            {
                PointBone(animator.GetBoneTransform(entry.bone), animator.GetBoneTransform(entry.child), root * entry.dir);
            }
        }

        private static void PointBone(Transform bone, Transform child, Vector3 worldDir)
        {
            if (bone == null || child == null)
            {
                return;
            }

            Vector3 current = child.position - bone.position;
            if (current.sqrMagnitude < 1e-10f)
            {
                return;
            }

            bone.rotation = Quaternion.FromToRotation(current, worldDir) * bone.rotation;
        }

        /// <summary>
        /// A new SkinnedMeshRenderer object named after the mesh, under parent, drawing the mesh
        /// with the material over the given bones.
        /// </summary>
        public static SkinnedMeshRenderer CreateSMRByMesh(Material material, Mesh mesh, Transform parent,
            Transform rootBone, Transform[] bones)
        {
            var go = new GameObject(mesh.name);
            go.transform.SetParent(parent, false);
            var smr = go.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = mesh;
            smr.sharedMaterial = material;
            smr.bones = bones;
            smr.rootBone = rootBone;
            return smr;
        }

        /// <summary>
        /// A new object that draws the mesh as it is stored (unskinned) with a MeshFilter and a
        /// MeshRenderer. The caller parents it.
        /// </summary>
        public static GameObject CreateMeshRendersByMesh(Material material, Mesh mesh)
        {
            var go = new GameObject(mesh.name);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            return go;
        }

        /// <summary>
        /// Clones the avatar that holds the renderers (the object with their Animator, or their
        /// common root) and keeps only the given renderers on the clone; other renderers and
        /// their objects are removed, the bones stay. The clone is inactive at the source's place.
        /// </summary>
        public static GameObject CloneGameObjectOnlyWithSRM(List<SkinnedMeshRenderer> smrs)
        {
            Transform root = smrs[0].GetComponentInParent<Animator>(true)?.transform ?? smrs[0].transform.root;
            var keep = new HashSet<string>();
            foreach (var smr in smrs)
            {
                keep.Add(PathUnder(root, smr.transform));
            }

            bool active = root.gameObject.activeSelf;
            root.gameObject.SetActive(false);
            var clone = Object.Instantiate(root.gameObject, root.parent);
            root.gameObject.SetActive(active);
            clone.name = root.name;

            foreach (var renderer in clone.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is SkinnedMeshRenderer && keep.Contains(PathUnder(clone.transform, renderer.transform)))
                {
                    continue;
                }

                // An object that only carried the renderer goes with it; one with children (bones)
                // keeps its place.
                if (renderer.transform.childCount == 0 && renderer.transform != clone.transform)
                {
                    Object.DestroyImmediate(renderer.gameObject);
                }
                else
                {
                    var filter = renderer.GetComponent<MeshFilter>();
                    Object.DestroyImmediate(renderer);
                    if (filter != null)
                    {
                        Object.DestroyImmediate(filter);
                    }
                }
            }

            return clone;
        }

        private static string PathUnder(Transform root, Transform t)
        {
            string path = "";
            for (; t != null && t != root; t = t.parent)
            {
                path = path.Length == 0 ? t.name : t.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Gives every mesh under root a MeshCollider of its mesh, so the stage can be hit by ray
        /// casts. Skinned meshes use their shared mesh as it is stored.
        /// </summary>
        public static void BindMeshCollider(Transform root)
        {
            foreach (var filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                filter.gameObject.AddMissingComponent<MeshCollider>().sharedMesh = filter.sharedMesh;
            }

            foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                smr.gameObject.AddMissingComponent<MeshCollider>().sharedMesh = smr.sharedMesh;
            }
        }

        public static void RemoveMeshCollider(Transform root)
        {
            foreach (var collider in root.GetComponentsInChildren<MeshCollider>(true))
            {
                Object.Destroy(collider);
            }
        }
    }
}
