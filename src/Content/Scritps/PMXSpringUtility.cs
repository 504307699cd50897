/*
 * Builds VRM spring-bone secondary motion for an MMD model from its PMX rigid bodies and joints.
 * LoadSecondary first removes any existing VRMSpringBone and VRMSpringBoneColliderGroup
 * components. GeneratePoint then links PMXRuntimePoint components on joined bones into trees and
 * turns each tree root into a PMXChainProcessor. GenerateCollide uses the point array from
 * GeneratePoint to add sphere collider groups for rigid bodies outside those trees, bucketed by
 * collision group. If the model has joints, each chain then gets a VRMSpringBone under a
 * "secondary" object, with every collider group and with parameters loaded from a Resources asset
 * picked by keyword.
 */
using LibMMD.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using VRM;

namespace Content.Scritps
{
  /// <summary>
  /// 主要逻辑有2个
  /// 1.创建物理点,按树形结构构建
  /// 2.按刚体创建碰撞器,并根据碰撞组添加到对应的碰撞组中
  /// </summary>
  public static class PMXSpringUtility
  {
    static string ColliderNameHead = "MMDCollider";
    /// <summary>
    /// This array is indexed in parallel with keyWords: a match at index i loads resPaths[i]. The
    /// first match wins. A name containing the fourth keyword also contains the third, so the
    /// search stops at index 2, and both entries point to the same asset.
    /// </summary>
    public static string[] resPaths =
    {
      "PMXSpringBone/Head",
      "PMXSpringBone/Xiong",
      "PMXSpringBone/ShangBanshen",
      "PMXSpringBone/ShangBanshen",
      "PMXSpringBone/XiaBanshen",
    };
    public static string[] keyWords =
    {
      "頭",
      "胸",
      "上半身",
      "上半身2",
      "下半身",
    };
    public static void LoadSecondary(Transform root,LibMMD.Unity3D.MMDModel mmdModel)
    {
      // An existing "secondary" child is reused, so repeated calls share one container.
      Transform secondary = root.Find("secondary");
      if (secondary == null)
      {
        secondary = new GameObject("secondary").transform;
        secondary.SetParent(root, false);
      }

      //清理原有VRM组件
      VRMSpringBone[] avatarSpringBones 
        = root.GetComponentsInChildren<VRMSpringBone>();
      VRMSpringBoneColliderGroup[] avatarSpringBoneColliderGroups 
        = root.GetComponentsInChildren<VRMSpringBoneColliderGroup>();
      // The components are gathered into one array before destruction. The "?? 0" keeps the size
      // correct when either lookup is null.
      var destroyComponents
        = new Component[(avatarSpringBones?.Length ?? 0) 
        + (avatarSpringBoneColliderGroups?.Length ?? 0)];

      int destroyComponentsHead = 0;
      if (avatarSpringBones != null)
      {
        foreach (VRMSpringBone avatarSpringBone in avatarSpringBones)
        {
          destroyComponents[destroyComponentsHead++] = avatarSpringBone;
        }
      }

      if (avatarSpringBoneColliderGroups != null)
      {
        foreach (VRMSpringBoneColliderGroup
          avatarSpringBoneColliderGroup in avatarSpringBoneColliderGroups)
        {
          destroyComponents[destroyComponentsHead++] 
            = avatarSpringBoneColliderGroup;
        }
      }
      foreach (Component component in destroyComponents)
      {
        // Destroy is used in play mode and DestroyImmediate outside it, following Unity's rules
        // for each mode.
        if (Application.isPlaying)
          GameObject.Destroy(component);
        else
          GameObject.DestroyImmediate(component);
      }


      var bones = mmdModel.bones;
      //1、构建点数据
      var createPointValue
        = GeneratePoint(bones,mmdModel);
      var allPoint = createPointValue.Item1;
      var constraintSearchList = createPointValue.Item2;

      //2、刚体数据
      var createCollide = GenerateCollide(bones,mmdModel,allPoint);

      //有约束的链条才会导入并实现主要物理效果
      if (mmdModel.RawMMDModel.Joints.Length != 0)
      {
        // Each entry is a chain processor on a tree-root bone. Its child points become this spring
        // bone's root bones.
        foreach (var item in constraintSearchList)
        {
          var newBone = new GameObject("MMDSpringBone" + item.name).transform;
          newBone.SetParent(secondary, false);

          var springBone = newBone.gameObject.AddComponent<VRMSpringBone>();
          // bones[1] is used as the centre, so the model needs at least two bones.
          springBone.m_center = bones[1];
          springBone.m_comment = "";
          springBone.m_gravityDir = Vector3.down;
          List<VRMSpringBoneColliderGroup> colliderGroups = new List<VRMSpringBoneColliderGroup>();
          // All non-null buckets are flattened, so every spring bone collides with every generated
          // group whatever its group or mask.
          for (int i = 0; i < createCollide.Length; i++)
          {
            if (createCollide[i] != null)
            {
              colliderGroups.AddRange(createCollide[i]);
            }
          }
          springBone.ColliderGroups = colliderGroups.ToArray();
          var rootTransforms = new List<Transform>();
          foreach (var childPoint in item.childPoints)
          {
            rootTransforms.Add(childPoint.transform);
          }
          springBone.RootBones = rootTransforms;
          // The chain's own name is checked first. If nothing matches, the names of its root bones
          // are checked. A keyLev of -1 falls back to the default asset.
          int keyLev = -1;
          for (int i = 0; i < keyWords.Length; i++)
          {
            if (item.name.Contains(keyWords[i]))
            {
              keyLev = i;
              break;
            }
          }
          if(keyLev < 0)
          {
            for (int i = 0; i < keyWords.Length; i++)
            {
              var found = rootTransforms.Find((obj) =>
              {
                return obj.name.Contains(keyWords[i]);
              });
              if (found != null)
              {
                keyLev = i;
                break;
              }
            }
          }
          PMXSpringBoneData tempData;
          if (keyLev >= 0)
          {
            tempData
            = Resources.Load<PMXSpringBoneData>(resPaths[keyLev]);
          }
          else //其他特殊情况
          {
            tempData
            = Resources.Load<PMXSpringBoneData>("PMXSpringBone/default");
          }
          // The four values come from the loaded PMXSpringBoneData asset.
          springBone.m_stiffnessForce = tempData.m_stiffnessForce;
          springBone.m_gravityPower = tempData.m_gravityPower;
          springBone.m_dragForce = tempData.m_dragForce;
          springBone.m_hitRadius = tempData.m_hitRadius;
        }
      }
      else
      {
        // Without joints, only a bare VRMSpringBone is added. No root bones or colliders are set
        // here.
        secondary.gameObject.AddComponent<VRMSpringBone>();
      }
    }


    /// <summary>
    /// Returns 16 lists indexed by the rigid body's CollisionGroup. A slot stays null when its
    /// group produced no collider.
    /// </summary>
    static List<VRMSpringBoneColliderGroup>[] GenerateCollide(
      Transform[] bones,
      LibMMD.Unity3D.MMDModel mmdModel,
      PMXRuntimePoint[] allPoint)
    {
      var strBuilder = new StringBuilder();
      HashSet<Transform> except = new HashSet<Transform>();
      for (int i = 0; i < allPoint.Length; i++)
      {
        // Root points were destroyed in GeneratePoint when they became chain processors. Unity's
        // overloaded == treats them as null here, so root bones themselves are not added to
        // except.
        if (allPoint[i] != null)
        {
          except.Add(allPoint[i].transform);
          strBuilder.AppendLine(allPoint[i].transform.name);
        }
      }
      Debug.LogWarning(strBuilder.ToString());
      var VRMSpringBoneColliderGroups = new List<VRMSpringBoneColliderGroup>[16];
      List<VRMSpringBoneColliderGroup> SpringBoneColliderGroups = new List<VRMSpringBoneColliderGroup>();
      int finaCount = mmdModel.RawMMDModel.Rigidbodies.Length;
      int createCollideCount = 0;
      var modelRootTran = mmdModel.gameObject.transform;
      for (int i = 0; i < finaCount; i++)
      {
        var item = mmdModel.RawMMDModel.Rigidbodies[i];
        // Rigid bodies with no bone (-1) or a bone index past the array are skipped.
        if (item.AssociatedBoneIndex >= 0 && bones.Length > item.AssociatedBoneIndex)
        {
          var bone = bones[item.AssociatedBoneIndex].gameObject;
          // When the bone has an entry in Alt_OriginalBoneDictionary, the collider is attached to
          // the mapped transform instead.
          if (mmdModel.Alt_OriginalBoneDictionary.ContainsKey(bone.transform))
          {
            bone = mmdModel.Alt_OriginalBoneDictionary[bone.transform].gameObject;
          }

          if (item.Type != MMDRigidBody.RigidBodyType.STATIC || item.Type != MMDRigidBody.RigidBodyType.DYNAMIC_ANCHORING_ROTATION_BONE)
          {
            // GetComponentsInParent<Transform> returns the bone and all its ancestors. A rigid
            // body is therefore skipped when its bone, or any bone above it, carries a point.
            if (!bone.GetComponentsInParent<Transform>().Any(x => except.Contains(x)))
            {
              createCollideCount++;
              Debug.LogWarning("add collider:" + bone.name);
              var collider = new GameObject(ColliderNameHead + item.Name)
              {
                transform = { parent = bone.transform }
              };
              // The rigid body position is given relative to the model root. Subtracting the
              // bone's world offset from the root turns it into a position relative to the bone.
              Vector3 boneRootOffset = bone.transform.position - modelRootTran.position;
              collider.transform.localPosition = item.Position - boneRootOffset;
              collider.transform.localRotation = Quaternion.Euler(item.Rotation);


              var vrmGropus = collider.AddComponent<VRMSpringBoneColliderGroup>();
              var sColliders = new List<VRMSpringBoneColliderGroup.SphereCollider>();

              // Each shape becomes spheres whose radius is Dimemsions.x, with the sphere's centre
              // at the collider object's origin.
              switch (item.Shape)
              {
                case MMDRigidBody.RigidBodyShape.SPHERE:
                  sColliders.Add(new VRMSpringBoneColliderGroup.SphereCollider()
                  {
                    Offset = Vector3.zero,
                    Radius = item.Dimemsions.x
                  });
                  break;
                case MMDRigidBody.RigidBodyShape.CAPSULE:
                  sColliders.Add(new VRMSpringBoneColliderGroup.SphereCollider()
                  {
                    Offset = Vector3.zero,
                    Radius = item.Dimemsions.x
                  });
                  // Capsules get floor(height / diameter) extra spheres, placed on alternating
                  // sides. For radius 0.5 and height 2.5, add = 2: j=0 gives OffsetLength -1, and
                  // j=1 gives +1. A third sphere (j=2) would get -2.
                  int add = Mathf.FloorToInt(item.Dimemsions.y / (item.Dimemsions.x * 2));
                  for (int j = 0; j < add; j++)
                  {
                    int pos = 1;
                    if (j % 2 == 0)
                    {
                      pos = -1;
                    }
                    int levPos = j / 2;
                    sColliders.Add(new VRMSpringBoneColliderGroup.SphereCollider()
                    {
                      Radius = item.Dimemsions.x,
                      OffsetLength = item.Dimemsions.x * (levPos + 1) * 2 * pos
                    });
                  }
                  break;
                // Boxes use only their x dimension, as a single sphere's radius.
                case MMDRigidBody.RigidBodyShape.BOX:
                  sColliders.Add(new VRMSpringBoneColliderGroup.SphereCollider()
                  {
                    Offset = Vector3.zero,
                    Radius = item.Dimemsions.x
                  });
                  break;
                default:
                  break;
              }
              vrmGropus.Colliders = sColliders.ToArray();
              vrmGropus.colliderGroup = item.CollisionGroup;
              // The mask is stored as a binary digit string without leading zeros. For example, 5
              // becomes "101".
              vrmGropus.colliderMask = Convert.ToString(item.CollisionMask, 2);
              SpringBoneColliderGroups.Add(vrmGropus);
              // Each group's list is created the first time a collider lands in that group.
              if (VRMSpringBoneColliderGroups[item.CollisionGroup] == null)
              {
                VRMSpringBoneColliderGroups[item.CollisionGroup]
                  = new List<VRMSpringBoneColliderGroup>();
              }
              VRMSpringBoneColliderGroups[item.CollisionGroup].Add(vrmGropus);
            }
          }
        }
      }
      Debug.LogWarning("createCollideCount:" + createCollideCount
        + " with except:" + except.Count);
      return VRMSpringBoneColliderGroups;
    }

    /// <summary>
    /// Returns one slot per bone index and the chain processors for every tree root. A slot is null
    /// when no usable joint touches that bone.
    /// </summary>
    static (PMXRuntimePoint[], List<PMXChainProcessor>) GeneratePoint(
      Transform[] bones,
      LibMMD.Unity3D.MMDModel mmdModel)
    {
      //1.生成总点链表
      //2.生成约束链条
      int finaCount = mmdModel.RawMMDModel.Joints.Length;
      PMXRuntimePoint[] allPoint
        = new PMXRuntimePoint[bones.Length];


      //从joints出发,构建总链表
      for (int i = 0; i < finaCount; i++)
      {
        var joint = mmdModel.RawMMDModel.Joints[i];
        var jointFromBoneRigidBodyData
          = mmdModel.RawMMDModel.Rigidbodies[joint.AssociatedRigidBodyIndex[0]];
        var jointToBoneRigidBodyData
          = mmdModel.RawMMDModel.Rigidbodies[joint.AssociatedRigidBodyIndex[1]];

        int fromBoneIndex = jointFromBoneRigidBodyData.AssociatedBoneIndex;
        int toBoneIndex = jointToBoneRigidBodyData.AssociatedBoneIndex;

        //如果骨骼列表索引小于任意含有关节约束的刚体的骨骼对象索引,或刚体没有骨骼(-1)
        //会导致数组越界,因此要判断
        if (fromBoneIndex >= 0 && toBoneIndex >= 0 && bones.Length > fromBoneIndex && bones.Length > toBoneIndex)
        {
          var fromBone = bones[fromBoneIndex];
          var toBone = bones[toBoneIndex];

          // Each bone gets at most one point, built from the first rigid body seen for it. Later
          // joints reuse that point.
          if (allPoint[fromBoneIndex] == null)
          {
            allPoint[fromBoneIndex]
              = BuildPMXRuntimePoint(fromBone, jointFromBoneRigidBodyData);
          }

          if (allPoint[toBoneIndex] == null)
          {
            allPoint[toBoneIndex]
              = BuildPMXRuntimePoint(toBone, jointToBoneRigidBodyData);
          }
          // A point keeps only its first parent. A joint to an already parented point, or to a
          // static rigid body, adds no link.
          if (allPoint[toBoneIndex].Parent == null
            && jointToBoneRigidBodyData.Type
            != MMDRigidBody.RigidBodyType.STATIC)
          {
            //构建关系
            allPoint[fromBoneIndex].AddChild(allPoint[toBoneIndex]);
          }
        }
      }

      //生成约束链条
      //分为两步
      //先遍历并记录所有
      //有约束的关节物理点
      List<PMXChainProcessor> constraintSearchList
        = new List<PMXChainProcessor>();
      int searchCount = 0;
      int pointListCount = 0;

      //从树的根节点开始,深度优先搜索树
      for (int i = 0; i < allPoint.Length; i++)
      {
        // A root is any point without a parent, and each root starts its own depth-first walk.
        if (allPoint[i] == null) continue;
        pointListCount++;
        if (allPoint[i].Parent == null)
        {
          searchCount++;
          //搜索只从树的根节点出发,
          //注意这里是,constraintSearchList的根链条(linklist head)
          SearchPointDepth(allPoint[i], constraintSearchList);
        }

      }
      Debug.LogWarning("pointListCount:" + pointListCount
        + " searchCount:" + searchCount +
        " pointAndConstraintList:" + constraintSearchList.Count);
      return (allPoint, constraintSearchList);
    }

    /// <summary>
    /// Walks one tree depth-first, visiting a parent before its children. A root becomes a chain
    /// processor that takes over its child points. Every other point gets its depth from its parent
    /// and is reparented when its transform is not under the parent point's transform.
    /// </summary>
    private static void SearchPointDepth(
      PMXRuntimePoint point,
      List<PMXChainProcessor> chainProcessList)
    {
      if (point == null) return;
      if (point.Parent == null)
      {
        // A root with no child list is destroyed and not walked further.
        if (point.childPoints == null)
        {
          Debug.LogError("destroy:" + point.transform.name);
          UnityEngine.Object.DestroyImmediate(point);
          return;
        }
        //先构建约束链条
        var tempPointAndConstraintProcessor
          = BuildPMXChainProcessor(point,
          point.rigidBody);
        tempPointAndConstraintProcessor.isUseLocalRadiusAndColliderMask = true;
        chainProcessList.Add(tempPointAndConstraintProcessor);

        tempPointAndConstraintProcessor.AddChild(point);
      }
      else
      {
        {
          // Climbs the transform ancestors looking for the parent point's transform. Reaching null
          // means the point is not below it, so it is moved under it with its world position kept.
          var temp = point.transform.parent;
          while (temp != null)
          {
            if (temp == point.Parent.transform)
            {
              break;
            }
            temp = temp.parent;
          }
          if (temp == null)
          {
            Debug.LogError(point.name + "不在父节点" + point.Parent.name + "下方,将其迁移过去,并保持位置信息不变");
            point.transform.SetParent(point.Parent.transform, true);
          }
        }
        // The parent was visited first, so its depth is already set.
        point.SetDepth(point.Parent.depth + 1);

      }
      var childs = point.childPoints;
      for (int i = 0; i < childs?.Count; i++)
      {
        SearchPointDepth(childs[i], chainProcessList);
      }
    }

    /// <summary>
    /// 构建约束链条
    /// </summary>
    /// <param name="rootPoint"></param>
    /// <param name="pointRigidBody"></param>
    /// <returns></returns>
    private static PMXChainProcessor BuildPMXChainProcessor(PMXRuntimePoint rootPoint, MMDRigidBody pointRigidBody)
    {
      //创建生成约束链条的对象
      //并将列表里的点移过去
      var tempChain = rootPoint.gameObject.AddComponent<PMXChainProcessor>();
      // A depth and index of -1 mark the processor as sitting above the bone points. The root's
      // child points move to the processor before the root's PMXRuntimePoint is destroyed
      // immediately, even in play mode.
      tempChain.rigidBody = rootPoint.rigidBody;
      tempChain.SetDepth(-1);
      tempChain.index = -1;
      tempChain.AddChild(rootPoint.childPoints);
      GameObject.DestroyImmediate(rootPoint);
      return tempChain;
    }
    private static PMXRuntimePoint BuildPMXRuntimePoint(
      Transform fromBone,
      MMDRigidBody jointFromBoneRigidBodyData)
    {
      // The point copies the rigid body's size, mass, damping, restitution, friction, group and
      // mask onto a new component on the bone.
      var finalPoint
        = fromBone.gameObject.AddComponent<PMXRuntimePoint>();
      finalPoint.rigidBody = jointFromBoneRigidBodyData;
      finalPoint.size_Dimemsions
        = jointFromBoneRigidBodyData.Dimemsions;
      finalPoint.Mass = jointFromBoneRigidBodyData.Mass;
      finalPoint.drag_TranslateDamp
        = jointFromBoneRigidBodyData.TranslateDamp;
      finalPoint.angularDrag_RotateDamp
        = jointFromBoneRigidBodyData.RotateDamp;
      finalPoint.PhysicMaterial_bounciness_Restitution
        = jointFromBoneRigidBodyData.Restitution;
      finalPoint.PhysicMaterial_Friction
        = jointFromBoneRigidBodyData.Friction;
      finalPoint.colliderGroup
        = jointFromBoneRigidBodyData.CollisionGroup;
      finalPoint.colliderMask
        = Convert.ToString(jointFromBoneRigidBodyData.CollisionMask, 2);
      return finalPoint;
    }

    /// <summary>
    /// Follows a chain of single links through the map. It returns true when it reaches a transform
    /// with no entry, and false at the first one with more than one child.
    /// </summary>
    static bool IsSingleLinkedPoint(Transform point, Dictionary<Transform, List<Transform>> pointList)
    {
      if (!pointList.TryGetValue(point, out var list))
      {
        return true;
      }

      if (list.Count > 1)
      {
        return false;
      }

      return IsSingleLinkedPoint(list[0], pointList);
    }
  }
}
