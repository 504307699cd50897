// Stand-in for Unity's Animation Rigging package: the rig, its builder and the constraints, holding their values; nothing
// is solved.
using System;
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    /// <summary>
    /// No weight here, unlike the package's Rig, which blends its constraints by a weight from 0 to
    /// 1.
    /// </summary>
    public class Rig : MonoBehaviour
    {
    }

    [Serializable]
    public class RigLayer
    {
        [SerializeField] private Rig m_Rig;
        [SerializeField] private bool m_Active = true;

        public RigLayer(Rig rig, bool active = true)
        {
            m_Rig = rig;
            m_Active = active;
        }

        public Rig rig
        {
            get { return m_Rig; }
        }

        public bool active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }
    }

    public class RigBuilder : MonoBehaviour
    {
        [SerializeField] private List<RigLayer> m_RigLayers = new List<RigLayer>();

        public List<RigLayer> layers
        {
            get { return m_RigLayers; }
            set { m_RigLayers = value; }
        }

        /// <summary>
        /// Always returns true and builds nothing; the package's Build makes the playable graph
        /// that evaluates the rig, and it can return false.
        /// </summary>
        public bool Build()
        {
            return true;
        }
    }

    [Serializable]
    public struct WeightedTransform
    {
        public Transform transform;
        public float weight;

        public WeightedTransform(Transform transform, float weight)
        {
            this.transform = transform;
            this.weight = weight;
        }
    }

    // A value type, as in Unity: a changed copy has to be assigned back.
    [Serializable]
    public struct WeightedTransformArray
    {
        [SerializeField] private WeightedTransform[] m_Items;

        public int Count
        {
            get { return m_Items == null ? 0 : m_Items.Length; }
        }

        public WeightedTransform this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new IndexOutOfRangeException();
                return m_Items[index];
            }
            set
            {
                if (index < 0 || index >= Count)
                    throw new IndexOutOfRangeException();
                // The array is copied before the write, so any other copy of this struct that
                // shared the old array keeps its values, as separate value-type copies would.
                var items = (WeightedTransform[])m_Items.Clone();
                items[index] = value;
                m_Items = items;
            }
        }

        /// <summary>
        /// Grows without limit here; the package's WeightedTransformArray holds at most eight
        /// items.
        /// </summary>
        public void Add(WeightedTransform value)
        {
            var items = new WeightedTransform[Count + 1];
            if (m_Items != null)
                m_Items.CopyTo(items, 0);
            items[Count] = value;
            m_Items = items;
        }

        public void SetWeight(int index, float weight)
        {
            var item = this[index];
            item.weight = weight;
            this[index] = item;
        }
    }

    public class RigConstraint<TData> : MonoBehaviour where TData : struct
    {
        [SerializeField] private float m_Weight = 1f;
        [SerializeField] private TData m_Data;

        public float weight
        {
            get { return m_Weight; }
            set { m_Weight = Mathf.Clamp01(value); }
        }

        public ref TData data
        {
            get { return ref m_Data; }
        }
    }

    [Serializable]
    public struct TwoBoneIKConstraintData
    {
        [SerializeField] private Transform m_Root;
        [SerializeField] private Transform m_Mid;
        [SerializeField] private Transform m_Tip;
        [SerializeField] private Transform m_Target;

        public Transform root { get => m_Root; set => m_Root = value; }
        public Transform mid { get => m_Mid; set => m_Mid = value; }
        public Transform tip { get => m_Tip; set => m_Tip = value; }
        public Transform target { get => m_Target; set => m_Target = value; }
    }

    public class TwoBoneIKConstraint : RigConstraint<TwoBoneIKConstraintData>
    {
    }

    /// <summary>
    /// Only the constrained object, sources and axes are kept; the package's aim constraint also
    /// has offsets, limits and axis masks.
    /// </summary>
    [Serializable]
    public struct MultiAimConstraintData
    {
        public enum Axis
        {
            X,
            X_NEG,
            Y,
            Y_NEG,
            Z,
            Z_NEG
        }

        [SerializeField] private Transform m_ConstrainedObject;
        [SerializeField] private WeightedTransformArray m_SourceObjects;
        [SerializeField] private Axis m_AimAxis;
        [SerializeField] private Axis m_UpAxis;

        public Transform constrainedObject { get => m_ConstrainedObject; set => m_ConstrainedObject = value; }
        public WeightedTransformArray sourceObjects { get => m_SourceObjects; set => m_SourceObjects = value; }
        public Axis aimAxis { get => m_AimAxis; set => m_AimAxis = value; }
        public Axis upAxis { get => m_UpAxis; set => m_UpAxis = value; }
    }

    public class MultiAimConstraint : RigConstraint<MultiAimConstraintData>
    {
    }

    [Serializable]
    public struct MultiParentConstraintData
    {
        [SerializeField] private Transform m_ConstrainedObject;
        [SerializeField] private WeightedTransformArray m_SourceObjects;

        public Transform constrainedObject { get => m_ConstrainedObject; set => m_ConstrainedObject = value; }
        public WeightedTransformArray sourceObjects { get => m_SourceObjects; set => m_SourceObjects = value; }
    }

    public class MultiParentConstraint : RigConstraint<MultiParentConstraintData>
    {
    }

    [Serializable]
    public struct MultiPositionConstraintData
    {
        [SerializeField] private Transform m_ConstrainedObject;
        [SerializeField] private WeightedTransformArray m_SourceObjects;

        public Transform constrainedObject { get => m_ConstrainedObject; set => m_ConstrainedObject = value; }
        public WeightedTransformArray sourceObjects { get => m_SourceObjects; set => m_SourceObjects = value; }
    }

    public class MultiPositionConstraint : RigConstraint<MultiPositionConstraintData>
    {
    }
}
