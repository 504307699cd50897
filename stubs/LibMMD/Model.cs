// Stand-in for LibMMD: the model data of a PMX file (LibMMD.Model). Positions are in Unity's space: the model turned
// to face +Z and 0.08 m to the MMD unit; rotations are in degrees.
using UnityEngine;

namespace LibMMD.Model
{
    public class RawMMDModel
    {
        public string Name;
        public string NameEn;
        public string Description;
        public string DescriptionEn;
        public Vertex[] Vertices;
        public int[] Triangles;
        public string[] Textures;
        public Part[] Parts;
        public Bone[] Bones;
        public Morph[] Morphs;
        public DisplayFrame[] DisplayFrames;
        public MMDRigidBody[] Rigidbodies;
        public Joint[] Joints;
    }

    public enum SkinningType
    {
        BDEF1,
        BDEF2,
        BDEF4,
        SDEF,
        QDEF
    }

    public class Vertex
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 UvCoordinate;
        public Vector4[] ExtraUvCoordinate;
        public SkinningType SkinningType;
        public int[] BoneIndices = new int[4];
        public float[] BoneWeights = new float[4];
        public Vector3 SdefC;
        public Vector3 SdefR0;
        public Vector3 SdefR1;
        public float EdgeScale;
    }

    // One material and the run of triangle indices it covers.
    public class Part
    {
        public string Name;
        public string NameEn;
        public Color DiffuseColor;
        public Color SpecularColor;
        public float Shiness;
        public Color AmbientColor;
        public byte DrawFlags;
        public Color EdgeColor;
        public float EdgeSize;
        public int TextureIndex;
        public int SphereTextureIndex;
        public int SphereMode;
        public bool SharedToon;
        public int ToonIndex;
        public string MetaInfo;
        public int BaseShift;
        public int TriangleIndexNum;
    }

    public class Bone
    {
        public string Name;
        public string NameEn;
        public Vector3 Position;
        public int ParentIndex;
        public int TransformLevel;
        public ushort Flags;
        public int ChildBoneIndex;
        public Vector3 ChildBoneOffset;
        public int AppendParentIndex;
        public float AppendRatio;
        public Vector3 FixedAxis;
        public Vector3 LocalAxisX;
        public Vector3 LocalAxisZ;
        public int ExternalParentKey;
        public BoneIK IK;
    }

    public class BoneIK
    {
        public int TargetIndex;
        public int LoopCount;
        public float LimitAngle;
        public IKLink[] Links;
    }

    public class IKLink
    {
        public int BoneIndex;
        public bool HasLimit;
        public Vector3 LowerLimit;
        public Vector3 UpperLimit;
    }

    public class Morph
    {
        public enum MorphType
        {
            Group,
            Vertex,
            Bone,
            Uv,
            ExtUv1,
            ExtUv2,
            ExtUv3,
            ExtUv4,
            Material,
            Flip,
            Impulse
        }

        public string Name;
        public string NameEn;
        public int Panel;
        public MorphType Type;
        public MorphData[] MorphDatas;
    }

    // One offset of a morph; the fields used depend on the morph's type.
    public class MorphData
    {
        public int Index;
        public float Weight;
        public Vector3 Offset;
        public Vector4 Vector;
        public Quaternion Rotation;
        public int MaterialOperation;
        public float[] MaterialValues;
        public bool Local;
        public Vector3 Torque;
    }

    public class DisplayFrame
    {
        public string Name;
        public string NameEn;
        public bool Special;
        public (bool isMorph, int index)[] Items;
    }

    public class MMDRigidBody
    {
        public enum RigidBodyShape
        {
            Sphere = 0,
            Box = 1,
            Capsule = 2,
            SPHERE = 0,
            BOX = 1,
            CAPSULE = 2
        }

        public enum RigidBodyType
        {
            Kinematics = 0,
            STATIC = 0,
            DYNAMIC = 1,
            DYNAMIC_ANCHORING_ROTATION_BONE = 2
        }

        public string Name;
        public string NameEn;
        public int AssociatedBoneIndex;
        public int CollisionGroup;
        public int CollisionMask;
        public RigidBodyShape Shape;
        public Vector3 Dimemsions;
        public Vector3 Position;
        public Vector3 Rotation;
        public float Mass;
        public float TranslateDamp;
        public float RotateDamp;
        public float Restitution;
        public float Friction;
        public RigidBodyType Type;
    }

    public class Joint
    {
        public string Name;
        public string NameEn;
        public int Type;
        public int[] AssociatedRigidBodyIndex = new int[2];
        public Vector3 Position;
        public Vector3 Rotation;
        public Vector3 PositionLowLimit;
        public Vector3 PositionHiLimit;
        public Vector3 RotationLowLimit;
        public Vector3 RotationHiLimit;
        public Vector3 SpringTranslate;
        public Vector3 SpringRotate;
    }
}
