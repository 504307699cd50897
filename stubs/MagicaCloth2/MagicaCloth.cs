// Stand-in for MagicaCloth2: the MagicaCloth component and its ClothSerializeData, whose ImportJson reads a preset's
// parameters and keeps the scene references; the colliders hold their size. No cloth is simulated.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace MagicaCloth2
{
    public class ClothProcess
    {
        public enum ClothType
        {
            MeshCloth,
            BoneCloth,
            BoneSpring
        }
    }

    [Serializable]
    public class NormalAlignmentSettings
    {
        public enum AlignmentMode
        {
            None,
            BoundingBoxCenter,
            Transform
        }

        public AlignmentMode alignmentMode = AlignmentMode.BoundingBoxCenter;
        [JsonIgnore] public Transform adjustmentTransform;
    }

    [Serializable]
    public class ColliderCollisionConstraint
    {
        public enum Mode
        {
            None,
            Point,
            Edge
        }

        public Mode mode = Mode.Point;
        public float friction = 0.05f;
        [JsonIgnore] public List<ColliderComponent> colliderList = new List<ColliderComponent>();
    }

    [Serializable]
    public class CurveSerializeData
    {
        public float value;
        public bool useCurve;

        public CurveSerializeData()
        {
        }

        public CurveSerializeData(float value)
        {
            this.value = value;
        }
    }

    [Serializable]
    public class AngleConstraint
    {
        public bool useAngle = true;
        public CurveSerializeData stiffness = new CurveSerializeData(0.2f);
    }

    [Serializable]
    public class ClothSerializeData
    {
        public ClothProcess.ClothType clothType = ClothProcess.ClothType.BoneCloth;
        [JsonIgnore] public List<Transform> rootBones = new List<Transform>();
        public float gravity = 5f;
        public Vector3 gravityDirection = new Vector3(0f, -1f, 0f);
        public CurveSerializeData damping = new CurveSerializeData(0.05f);
        public CurveSerializeData radius = new CurveSerializeData(0.02f);
        public AngleConstraint angleRestorationConstraint = new AngleConstraint();
        public AngleConstraint angleLimitConstraint = new AngleConstraint { useAngle = false };
        public NormalAlignmentSettings normalAlignmentSetting = new NormalAlignmentSettings();
        public ColliderCollisionConstraint colliderCollisionConstraint = new ColliderCollisionConstraint();

        // Sets the parameters the JSON names; the bones, colliders and transforms stay as they are.
        public bool ImportJson(string json)
        {
            try
            {
                JsonConvert.PopulateObject(json, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Reuse });
                return true;
            }
            catch (JsonException e)
            {
                Debug.LogError("MagicaCloth preset: " + e.Message);
                return false;
            }
        }
    }

    public class MagicaCloth : MonoBehaviour
    {
        [SerializeField] private ClothSerializeData serializeData = new ClothSerializeData();

        public ClothSerializeData SerializeData
        {
            get { return serializeData; }
        }

        public bool IsBuilt { get; private set; }

        /// <summary>
        /// Unlike MagicaCloth2, where BuildAndRun builds the cloth and starts its simulation, this
        /// stub builds and runs nothing: it only sets IsBuilt to whether rootBones holds at least
        /// one entry, so IsBuilt stays false when no root bone was added before the call.
        /// </summary>
        public void BuildAndRun()
        {
            IsBuilt = serializeData.rootBones.Count > 0;
        }
    }

    public abstract class ColliderComponent : MonoBehaviour
    {
        [SerializeField] protected Vector3 size;
        public Vector3 center;

        public Vector3 GetSize()
        {
            return size;
        }
    }

    public class MagicaSphereCollider : ColliderComponent
    {
        public void SetSize(float radius)
        {
            size = new Vector3(radius, 0f, 0f);
        }

        public void SetSize(Vector3 size)
        {
            this.size = size;
        }
    }

    public class MagicaCapsuleCollider : ColliderComponent
    {
        public enum Direction
        {
            X,
            Y,
            Z
        }

        public Direction direction = Direction.X;

        // Start radius, end radius, length.
        public void SetSize(float startRadius, float endRadius, float length)
        {
            size = new Vector3(startRadius, endRadius, length);
        }
    }
}
