/*
 * Turns an MMD model's joints and rigid bodies into MagicaCloth bone cloths and colliders, placed
 * under a child named secondary. LoadSecondary runs the steps in order. GeneratePoint puts a
 * PMXRuntimePoint on each bone that a joint touches, links the points into trees and swaps each
 * tree root for a PMXChainProcessor. GenerateCollider then adds Magica colliders for rigid bodies
 * whose bones lie outside those chains. Last, each processor gets a MagicaCloth loaded from a
 * preset chosen by bone-name keyword. Points are destroyed with DestroyImmediate along the way, so
 * later steps see them as null.
 */
namespace Content.Scritps {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using LibMMD.Model;
    using LibMMD.Unity3D;
    using MagicaCloth2;
    using UnityEngine;
    
    public static class PMXMagicClothUtiil {
        private static string ColliderNameHead = "MMDCollider";
        /// <summary>
        /// Indexed in step with keyWords: a match on keyWords[i] loads resPaths[i], so entries 2
        /// and 3 both give the cape preset.
        /// </summary>
        public static string[] resPaths = new string[] {
                "PMXMagicCloth/CUS_Preset_LongHair",
                "PMXMagicCloth/CUS_Preset_Xiong",
                "PMXMagicCloth/CUS_Preset_Cape",
                "PMXMagicCloth/CUS_Preset_Cape",
                "PMXMagicCloth/CUS_Preset_Skirt"};
        /// <summary>
        /// Tested in this order with Contains, and the first match wins; a name holding 上半身2 also
        /// contains 上半身, so it stops at index 2.
        /// </summary>
        public static string[] keyWords = new string[] {"頭","胸","上半身","上半身2","下半身"};
        public static void LoadSecondary(Transform root, LibMMD.Unity3D.MMDModel mmdModel) {
            Transform secondaryRoot = root.Find("secondary");
            if (secondaryRoot == null) {
                secondaryRoot = new GameObject("secondary").transform;
                secondaryRoot.SetParent(root, false);
            }
            Transform[] bones = mmdModel.bones;
            System.ValueTuple<PMXRuntimePoint[], List<PMXChainProcessor>> points = GeneratePoint(bones, mmdModel);
            PMXRuntimePoint[] allPoints = points.Item1;
            List<PMXChainProcessor> chainProcessors = points.Item2;
            // Must follow GeneratePoint, because the live entries of allPoints mark the chain
            // bones that get no collider of their own.
            GenerateCollider(bones, mmdModel, allPoints);
            if (mmdModel.RawMMDModel.Joints.Length != 0) {
                foreach (PMXChainProcessor processor in chainProcessors) {
                    GameObject springBoneObject = new GameObject("MMDSpringBone" + processor.name);
                    springBoneObject.transform.SetParent(secondaryRoot, false);
                    MagicaCloth cloth = springBoneObject.AddComponent<MagicaCloth>();
                    ClothSerializeData serializeData = cloth.SerializeData;
                    List<Transform> rootBones = new List<Transform>();
                    // The processor's children are the chain's first moving bones, and the
                    // processor bone itself is not a root bone. childPoints is non-null here,
                    // since a processor is only built for a point that already had children.
                    foreach (PMXRuntimePoint point in processor.childPoints) {
                        rootBones.Add(point.transform);
                    }
                    serializeData.normalAlignmentSetting.alignmentMode = NormalAlignmentSettings.AlignmentMode.Transform;
                    serializeData.normalAlignmentSetting.adjustmentTransform = processor.transform;
                    // The processor's own name is tried first; only if it fails is each keyword
                    // tried against the root bone names, and -1 falls back to the accessory
                    // preset.
                    int selectedIndex = -1;
                    for (int i = 0; i < keyWords.Length; i++) {
                        if (processor.name.Contains(keyWords[i])) {
                            selectedIndex = i;
                            break;
                        }
                    }
                    if (selectedIndex < 0) {
                        // Keywords form the outer loop, so keyword order beats bone order: with
                        // roots [X containing 下半身, Y containing 胸], index 1 is chosen from Y.
                        for (int i = 0; i < keyWords.Length; i++) {
                            var found = rootBones.Find(obj => obj.name.Contains(keyWords[i]));
                            if (found != null) {
                                selectedIndex = i;
                                break;
                            }
                        }
                    }
                    string presetJson;
                    if (selectedIndex >= 0) {
                        presetJson = Resources.Load<TextAsset>(resPaths[selectedIndex]).text;
                    } else {
                        presetJson = Resources.Load<TextAsset>("PMXMagicCloth/CUS_Preset_Accessory").text;
                    }
                    
                    // The preset is imported first, so the fields assigned below replace whatever
                    // it held for them.
                    serializeData.ImportJson(presetJson);
                    serializeData.colliderCollisionConstraint.mode = ColliderCollisionConstraint.Mode.Point;
                    // The long hair preset takes every collider in the 上半身 subtree when that bone
                    // exists, which reaches beyond the chain's own bones; every other preset only
                    // gets colliders at or below the processor bone.
                    if (selectedIndex == 0) {
                        // FirstOrDefault on a dictionary yields a default pair with a null Key
                        // when no bone has that name, hence the Key check.
                        var temp = mmdModel.OriginalBone_IndexDictionary.FirstOrDefault( obj => obj.Key.name == "上半身");
                        if(temp.Key != null){
                            var collToGet = temp.Key.GetComponentsInChildren<ColliderComponent>();
                            serializeData.colliderCollisionConstraint.colliderList.AddRange(collToGet);
                        } else {
                            var collToGet = processor.GetComponentsInChildren<ColliderComponent>();
                            serializeData.colliderCollisionConstraint.colliderList.AddRange(collToGet);
                        }
                    } else {
                        // GenerateCollider skips bones that sit at or below a live chain point, so
                        // what is found here lies on the processor bone or on its descendants
                        // outside the chain.
                        var collToGet = processor.GetComponentsInChildren<ColliderComponent>();
                        serializeData.colliderCollisionConstraint.colliderList.AddRange(collToGet);
                    }

                    // rootBones and the cloth type must be in place before BuildAndRun, which
                    // builds the cloth from these settings.
                    serializeData.clothType = ClothProcess.ClothType.BoneCloth;
                    serializeData.rootBones = rootBones;
                    cloth.BuildAndRun();
                }
            }
        }
        /// <summary>
        /// Adds one collider GameObject for each rigid body whose bone has no live point at or
        /// above it, and returns the colliders grouped by collision group. Chain roots swapped for
        /// processors, and lone points, compare equal to null, so they stay out of except and their
        /// bones can still get colliders.
        /// </summary>
        private static List<ColliderComponent>[] GenerateCollider(Transform[] bones, LibMMD.Unity3D.MMDModel mmdModel, PMXRuntimePoint[] allPoint) {
            StringBuilder sb = new StringBuilder();
            HashSet<Transform> except = new HashSet<Transform>();
            for (int i = 0; i < allPoint.Length; i++) {
                if (allPoint[i] != null) {
                    except.Add(allPoint[i].transform);
                    sb.AppendLine(allPoint[i].transform.name);
                }
            }
            Debug.LogWarning(sb.ToString());
            // 16 slots indexed directly by CollisionGroup; a slot gets its list on first use and
            // otherwise stays null.
            var ret = new List<ColliderComponent>[16];
            var root = mmdModel.gameObject.transform;
            int createCollideCount = 0;
            for (int j = 0; j < mmdModel.RawMMDModel.Rigidbodies.Length; j++) {
                MMDRigidBody rigid = mmdModel.RawMMDModel.Rigidbodies[j];
                // Rigid bodies with no bone (-1) or pointing past the bone array are skipped.
                if (rigid.AssociatedBoneIndex < 0 || bones.Length <= rigid.AssociatedBoneIndex) {
                    continue;
                }
                GameObject bone = bones[rigid.AssociatedBoneIndex].gameObject;
                if (mmdModel.Alt_OriginalBoneDictionary.ContainsKey(bone.transform)) {
                    bone = mmdModel.Alt_OriginalBoneDictionary[bone.transform].gameObject;
                }
                // GetComponentsInParent includes the bone itself, so a bone that carries a point
                // is skipped as well.
                var temp = bone.GetComponentsInParent<Transform>();
                var toCheck = temp.Any(x => except.Contains(x));
                if (toCheck) {
                    continue;
                }
                createCollideCount++;
                Debug.LogWarning("add collider:"+bone.name);
                GameObject gameObject = new GameObject(ColliderNameHead + rigid.Name);
                gameObject.transform.parent = bone.transform;
                // rigid.Position is treated as relative to the model root, and the bone's offset
                // from the root is taken off. Example: rigid at (0, 1.5, 0) with the bone at (0,
                // 1.4, 0) gives localPosition (0, 0.1, 0).
                Vector3 dis = bone.transform.position - root.position;
                gameObject.transform.localPosition = rigid.Position - dis;
                gameObject.transform.localRotation = Quaternion.Euler(rigid.Rotation);
                ColliderComponent tmpComponent = null;
                // A box gets a sphere collider sized by its x dimension on all axes; a capsule
                // passes x, x and y to SetSize and runs along local Y.
                switch (rigid.Shape) {
                    case MMDRigidBody.RigidBodyShape.Box: {
                            var collider = gameObject.AddComponent<MagicaSphereCollider>();
                            collider.SetSize(new Vector3(rigid.Dimemsions.x, rigid.Dimemsions.x, rigid.Dimemsions.x));
                            tmpComponent = collider;
                            break;
                        }
                    case MMDRigidBody.RigidBodyShape.Capsule: {
                            var collider = gameObject.AddComponent<MagicaCapsuleCollider>();
                            collider.SetSize(rigid.Dimemsions.x, rigid.Dimemsions.x, rigid.Dimemsions.y);
                            tmpComponent = collider;
                            collider.direction = MagicaCapsuleCollider.Direction.Y;
                            break;
                        }
                    case MMDRigidBody.RigidBodyShape.Sphere: {
                            var collider = gameObject.AddComponent<MagicaSphereCollider>();
                            collider.SetSize(rigid.Dimemsions.x);
                            tmpComponent = collider;
                            break;
                        }
                }
                if (ret[rigid.CollisionGroup] == null) {
                    ret[rigid.CollisionGroup] = new List<ColliderComponent>();
                }
                ret[rigid.CollisionGroup].Add(tmpComponent);
            }
            Debug.LogWarning("createCollideCount:"+createCollideCount +" with except:"+except.Count);
            return ret;
        }

        /// <summary>
        /// Builds the point trees in an array indexed by bone index, then starts SearchPointDepth
        /// from every parentless point. Returns that array, which still holds the swapped and
        /// destroyed entries, together with the processors.
        /// </summary>
        private static (PMXRuntimePoint[], List<PMXChainProcessor>) GeneratePoint(Transform[] bones, LibMMD.Unity3D.MMDModel mmdModel) {
            PMXRuntimePoint[] ret = new PMXRuntimePoint[bones.Length];
            for (int i = 0; i < mmdModel.RawMMDModel.Joints.Length; i++) {
                LibMMD.Model.Joint joint = mmdModel.RawMMDModel.Joints[i];
                MMDRigidBody rigidBody1 = mmdModel.RawMMDModel.Rigidbodies[joint.AssociatedRigidBodyIndex[0]];
                MMDRigidBody rigidBody2 = mmdModel.RawMMDModel.Rigidbodies[joint.AssociatedRigidBodyIndex[1]];
                int fromBoneIndex = rigidBody1.AssociatedBoneIndex;
                int toBoneIndex = rigidBody2.AssociatedBoneIndex;
                if (fromBoneIndex < 0 || toBoneIndex < 0 || bones.Length <= fromBoneIndex || bones.Length <= toBoneIndex) {
                    continue;
                }
                Transform fromBone = bones[fromBoneIndex];
                Transform toBone = bones[toBoneIndex];
                // Points are made once per bone, so when rigid bodies share a bone, the first
                // joint to reach that bone decides which body is copied.
                if (ret[fromBoneIndex] == null) {
                    ret[fromBoneIndex] = BuildPMXRuntimePoint(fromBone, rigidBody1);
                }
                if (ret[toBoneIndex] == null) {
                    ret[toBoneIndex] = BuildPMXRuntimePoint(toBone, rigidBody2);
                }

                // A point keeps the first parent it gets, and later joints that lead into it are
                // skipped.
                if(ret[toBoneIndex].Parent != null){
                    continue;
                }
                // A joint into a kinematic body creates both points but links nothing; a joint
                // from a kinematic body to a moving one makes the moving point a child.
                if (rigidBody2.Type != MMDRigidBody.RigidBodyType.Kinematics) {
                    ret[fromBoneIndex].AddChild(ret[toBoneIndex]);
                }
            }
            
            List<PMXChainProcessor> pointAndConstraintList = new List<PMXChainProcessor>();
            int searchCount = 0;
            int pointListCount = 0;
            // Only parentless points start a search, and their descendants are reached through
            // recursion.
            for (int i = 0; i < ret.Length; i++) {
                if (ret[i] != null) {
                    pointListCount++;
                    if (ret[i].Parent == null) {
                        searchCount++;
                        SearchPointDepth(ret[i], pointAndConstraintList);
                    }
                }
            }

            UnityEngine.Debug.LogWarning("pointListCount:" + pointListCount + " searchCount:" + searchCount + " pointAndConstraintList:" + pointAndConstraintList.Count);
            return (ret, pointAndConstraintList);

        }

        /// <summary>
        /// Depth-first over one tree. A parentless point with children becomes a processor; every
        /// other point is moved under its parent's transform if needed and gets depth parent + 1.
        /// Children of a processor therefore get depth 0, since the processor has depth -1.
        /// </summary>
        private static void SearchPointDepth(PMXRuntimePoint point, List<PMXChainProcessor> chainProcessList) {
            
            if (point == null) {
                return;
            }
            if (point.Parent == null) {
                if (point.childPoints == null) {
                    UnityEngine.Debug.LogError("destroy:"+point.transform.name);
                    UnityEngine.Object.DestroyImmediate(point);// 无需保留点 :(前提是它没有子节点)
                    return;
                }
                // Moves the children over to the processor and destroys point, yet
                // point.childPoints is still read below to recurse into them.
                var processor = BuildPMXChainProcessor(point, point.rigidBody);
                processor.isUseLocalRadiusAndColliderMask = true;
                chainProcessList.Add(processor);
                // The root point is destroyed by now and compares equal to null, so AddChild skips
                // it; rootBones hold only the root's children.
                processor.AddChild(point);
                
            } else {
                // Walks up the hierarchy looking for the parent point's transform; reaching null
                // means this bone is outside its parent's subtree.
                var parentTransform = point.transform.parent;
                while (parentTransform != null) {
                    if (parentTransform == point.Parent.transform) {
                        break;
                    }
                    parentTransform = parentTransform.parent;
                }

                if (parentTransform == null) {
                    UnityEngine.Debug.LogError("" + point.name + "不在父节点" + point.Parent.name + "下方,将其迁移过去,并保持位置信息不变");
                    // World position is kept, and the chain ends up under the processor bone,
                    // where the cloth and the GetComponentsInChildren collider lookups reach it.
                    point.transform.SetParent(point.Parent.transform, true);
                }
                point.SetDepth(point.Parent.depth + 1);
            }
            int childCount = point.childPoints?.Count ?? 0;
            for (int i = 0; i < childCount; i++) {
                SearchPointDepth(point.childPoints[i], chainProcessList);
            }
        }

        /// <summary>
        /// Swaps a root point for a processor on the same GameObject: it copies rigidBody, sets
        /// depth and index to -1, takes over the root's children, which now name the processor as
        /// Parent, and destroys the old component at once.
        /// </summary>
        private static PMXChainProcessor BuildPMXChainProcessor(PMXRuntimePoint rootPoint, MMDRigidBody pointRigidBody) {
            PMXChainProcessor proc = rootPoint.gameObject.AddComponent<PMXChainProcessor>();
            proc.rigidBody = rootPoint.rigidBody;
            proc.SetDepth(-1);
            proc.index = -1;
            proc.AddChild(rootPoint.childPoints);
            UnityEngine.Object.DestroyImmediate(rootPoint);
            return proc;
        }

        private static PMXRuntimePoint BuildPMXRuntimePoint(Transform fromBone, MMDRigidBody jointFromBoneRigidBodyData) {
            PMXRuntimePoint jointFromBone = fromBone.gameObject.AddComponent<PMXRuntimePoint>();
            jointFromBone.rigidBody = jointFromBoneRigidBodyData;
            jointFromBone.size_Dimemsions = jointFromBoneRigidBodyData.Dimemsions;
            jointFromBone.Mass = jointFromBoneRigidBodyData.Mass;
            jointFromBone.drag_TranslateDamp = jointFromBoneRigidBodyData.TranslateDamp;
            jointFromBone.angularDrag_RotateDamp = jointFromBoneRigidBodyData.RotateDamp;
            jointFromBone.PhysicMaterial_bounciness_Restitution = jointFromBoneRigidBodyData.Restitution;
            jointFromBone.PhysicMaterial_Friction = jointFromBoneRigidBodyData.Friction;
            jointFromBone.colliderGroup = jointFromBoneRigidBodyData.CollisionGroup;
            // Stored as a base-2 string with no leading zeros; a mask of 5 becomes "101".
            jointFromBone.colliderMask = Convert.ToString(jointFromBoneRigidBodyData.CollisionMask, 2);
            return jointFromBone;
        }



        /// <summary>
        /// Follows single links through pointList: true on reaching a point with no entry, false
        /// once a point maps to more than one. Example: A→[B], B→[C] gives true; A→[B], B→[C, D]
        /// gives false.
        /// </summary>
        private static bool IsSingleLinkedPoint(Transform point, Dictionary<Transform, List<Transform>> pointList) {
            if (!pointList.TryGetValue(point, out var tempList)) {
                return true;
            }
            if (tempList.Count > 1) {
                return false;
            }
            return IsSingleLinkedPoint(tempList[0], pointList);
        }
    }
}
