// Stand-in for LibMMD: the PMX 2.0/2.1 reader (header, text encoding, names and comments, vertices, faces, textures,
// materials, bones, morphs, display frames, rigid bodies and joints; 2.1 soft bodies are not read).
using System;
using System.IO;
using System.Text;
using LibMMD.Model;
using UnityEngine;

namespace LibMMD.Reader
{
    public static class PMXReader
    {
        public static RawMMDModel Read(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
                return new State(reader).Read();
        }

        private class State
        {
            private readonly BinaryReader r;
            private Encoding encoding;
            private int extraUv;
            private int vertexIndexSize, textureIndexSize, materialIndexSize, boneIndexSize, morphIndexSize, rigidIndexSize;

            public State(BinaryReader reader)
            {
                r = reader;
            }

            public RawMMDModel Read()
            {
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "PMX ")
                    throw new InvalidDataException("not a PMX file");
                var version = r.ReadSingle();
                if (version < 2.0f || version > 2.1f)
                    throw new InvalidDataException("unsupported PMX version " + version);
                var globals = r.ReadBytes(r.ReadByte());
                if (globals.Length < 8)
                    throw new InvalidDataException("bad PMX header");
                encoding = globals[0] == 0 ? Encoding.Unicode : Encoding.UTF8;
                extraUv = globals[1];
                vertexIndexSize = globals[2];
                textureIndexSize = globals[3];
                materialIndexSize = globals[4];
                boneIndexSize = globals[5];
                morphIndexSize = globals[6];
                rigidIndexSize = globals[7];

                var model = new RawMMDModel
                {
                    Name = Text(),
                    NameEn = Text(),
                    Description = Text(),
                    DescriptionEn = Text()
                };

                model.Vertices = new Vertex[Count()];
                for (var i = 0; i < model.Vertices.Length; i++)
                    model.Vertices[i] = ReadVertex();

                model.Triangles = new int[Count()];
                for (var i = 0; i < model.Triangles.Length; i++)
                    model.Triangles[i] = VertexIndex();

                model.Textures = new string[Count()];
                for (var i = 0; i < model.Textures.Length; i++)
                    model.Textures[i] = Text().Replace('\\', '/');

                model.Parts = new Part[Count()];
                var shift = 0;
                for (var i = 0; i < model.Parts.Length; i++)
                {
                    model.Parts[i] = ReadPart(shift);
                    shift += model.Parts[i].TriangleIndexNum;
                }

                model.Bones = new Bone[Count()];
                for (var i = 0; i < model.Bones.Length; i++)
                    model.Bones[i] = ReadBone();

                model.Morphs = new Morph[Count()];
                for (var i = 0; i < model.Morphs.Length; i++)
                    model.Morphs[i] = ReadMorph();

                model.DisplayFrames = new DisplayFrame[Count()];
                for (var i = 0; i < model.DisplayFrames.Length; i++)
                {
                    var frame = new DisplayFrame { Name = Text(), NameEn = Text(), Special = r.ReadByte() != 0 };
                    frame.Items = new (bool, int)[Count()];
                    for (var j = 0; j < frame.Items.Length; j++)
                    {
                        var isMorph = r.ReadByte() == 1;
                        frame.Items[j] = (isMorph, isMorph ? Index(morphIndexSize) : Index(boneIndexSize));
                    }
                    model.DisplayFrames[i] = frame;
                }

                model.Rigidbodies = new MMDRigidBody[Count()];
                for (var i = 0; i < model.Rigidbodies.Length; i++)
                    model.Rigidbodies[i] = ReadRigidBody();

                model.Joints = new Joint[Count()];
                for (var i = 0; i < model.Joints.Length; i++)
                    model.Joints[i] = ReadJoint();
                return model;
            }

            private Vertex ReadVertex()
            {
                var v = new Vertex
                {
                    Position = MMDSpace.ToUnityPosition(Vec3()),
                    Normal = MMDSpace.Turn(Vec3()),
                    UvCoordinate = MMDSpace.FlipUv(Vec2()),
                    ExtraUvCoordinate = new Vector4[extraUv]
                };
                for (var i = 0; i < extraUv; i++)
                    v.ExtraUvCoordinate[i] = Vec4();
                v.SkinningType = (SkinningType)r.ReadByte();
                switch (v.SkinningType)
                {
                    case SkinningType.BDEF1:
                        v.BoneIndices[0] = Index(boneIndexSize);
                        v.BoneWeights[0] = 1f;
                        break;
                    case SkinningType.BDEF2:
                    case SkinningType.SDEF:
                        v.BoneIndices[0] = Index(boneIndexSize);
                        v.BoneIndices[1] = Index(boneIndexSize);
                        v.BoneWeights[0] = r.ReadSingle();
                        v.BoneWeights[1] = 1f - v.BoneWeights[0];
                        if (v.SkinningType == SkinningType.SDEF)
                        {
                            v.SdefC = MMDSpace.ToUnityPosition(Vec3());
                            v.SdefR0 = MMDSpace.ToUnityPosition(Vec3());
                            v.SdefR1 = MMDSpace.ToUnityPosition(Vec3());
                        }
                        break;
                    case SkinningType.BDEF4:
                    case SkinningType.QDEF:
                        for (var i = 0; i < 4; i++)
                            v.BoneIndices[i] = Index(boneIndexSize);
                        for (var i = 0; i < 4; i++)
                            v.BoneWeights[i] = r.ReadSingle();
                        break;
                    default:
                        throw new InvalidDataException("bad vertex skinning type " + (int)v.SkinningType);
                }
                v.EdgeScale = r.ReadSingle();
                return v;
            }

            private Part ReadPart(int shift)
            {
                var p = new Part
                {
                    Name = Text(),
                    NameEn = Text(),
                    DiffuseColor = Color4(),
                    SpecularColor = Color3(),
                    Shiness = r.ReadSingle(),
                    AmbientColor = Color3(),
                    DrawFlags = r.ReadByte(),
                    EdgeColor = Color4(),
                    EdgeSize = r.ReadSingle(),
                    TextureIndex = Index(textureIndexSize),
                    SphereTextureIndex = Index(textureIndexSize),
                    SphereMode = r.ReadByte(),
                    SharedToon = r.ReadByte() == 1
                };
                p.ToonIndex = p.SharedToon ? r.ReadByte() : Index(textureIndexSize);
                p.MetaInfo = Text();
                p.BaseShift = shift;
                p.TriangleIndexNum = r.ReadInt32();
                return p;
            }

            private Bone ReadBone()
            {
                var b = new Bone
                {
                    Name = Text(),
                    NameEn = Text(),
                    Position = MMDSpace.ToUnityPosition(Vec3()),
                    ParentIndex = Index(boneIndexSize),
                    TransformLevel = r.ReadInt32(),
                    Flags = r.ReadUInt16(),
                    ChildBoneIndex = -1,
                    AppendParentIndex = -1
                };
                if ((b.Flags & 0x0001) != 0)
                    b.ChildBoneIndex = Index(boneIndexSize);
                else
                    b.ChildBoneOffset = MMDSpace.ToUnityPosition(Vec3());
                if ((b.Flags & 0x0300) != 0)
                {
                    b.AppendParentIndex = Index(boneIndexSize);
                    b.AppendRatio = r.ReadSingle();
                }
                if ((b.Flags & 0x0400) != 0)
                    b.FixedAxis = MMDSpace.Turn(Vec3());
                if ((b.Flags & 0x0800) != 0)
                {
                    b.LocalAxisX = MMDSpace.Turn(Vec3());
                    b.LocalAxisZ = MMDSpace.Turn(Vec3());
                }
                if ((b.Flags & 0x2000) != 0)
                    b.ExternalParentKey = r.ReadInt32();
                if ((b.Flags & 0x0020) != 0)
                {
                    var ik = new BoneIK
                    {
                        TargetIndex = Index(boneIndexSize),
                        LoopCount = r.ReadInt32(),
                        LimitAngle = r.ReadSingle() * Mathf.Rad2Deg
                    };
                    ik.Links = new IKLink[Count()];
                    for (var i = 0; i < ik.Links.Length; i++)
                    {
                        var link = new IKLink { BoneIndex = Index(boneIndexSize), HasLimit = r.ReadByte() == 1 };
                        if (link.HasLimit)
                            Limits(MMDSpace.ToUnityEuler(Vec3()), MMDSpace.ToUnityEuler(Vec3()), out link.LowerLimit, out link.UpperLimit);
                        ik.Links[i] = link;
                    }
                    b.IK = ik;
                }
                return b;
            }

            private Morph ReadMorph()
            {
                var m = new Morph { Name = Text(), NameEn = Text(), Panel = r.ReadByte(), Type = (Morph.MorphType)r.ReadByte() };
                m.MorphDatas = new MorphData[Count()];
                for (var i = 0; i < m.MorphDatas.Length; i++)
                {
                    var d = new MorphData();
                    switch (m.Type)
                    {
                        case Morph.MorphType.Group:
                        case Morph.MorphType.Flip:
                            d.Index = Index(morphIndexSize);
                            d.Weight = r.ReadSingle();
                            break;
                        case Morph.MorphType.Vertex:
                            d.Index = VertexIndex();
                            d.Offset = MMDSpace.ToUnityPosition(Vec3());
                            break;
                        case Morph.MorphType.Bone:
                            d.Index = Index(boneIndexSize);
                            d.Offset = MMDSpace.ToUnityPosition(Vec3());
                            d.Rotation = MMDSpace.Turn(new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
                            break;
                        case Morph.MorphType.Uv:
                        case Morph.MorphType.ExtUv1:
                        case Morph.MorphType.ExtUv2:
                        case Morph.MorphType.ExtUv3:
                        case Morph.MorphType.ExtUv4:
                            d.Index = VertexIndex();
                            d.Vector = Vec4();
                            break;
                        case Morph.MorphType.Material:
                            d.Index = Index(materialIndexSize);
                            d.MaterialOperation = r.ReadByte();
                            d.MaterialValues = new float[28];
                            for (var j = 0; j < 28; j++)
                                d.MaterialValues[j] = r.ReadSingle();
                            break;
                        case Morph.MorphType.Impulse:
                            d.Index = Index(rigidIndexSize);
                            d.Local = r.ReadByte() == 1;
                            d.Offset = MMDSpace.Turn(Vec3());
                            d.Torque = MMDSpace.Turn(Vec3());
                            break;
                        default:
                            throw new InvalidDataException("bad morph type " + (int)m.Type);
                    }
                    m.MorphDatas[i] = d;
                }
                return m;
            }

            private MMDRigidBody ReadRigidBody()
            {
                return new MMDRigidBody
                {
                    Name = Text(),
                    NameEn = Text(),
                    AssociatedBoneIndex = Index(boneIndexSize),
                    CollisionGroup = r.ReadByte(),
                    CollisionMask = r.ReadUInt16(),
                    Shape = (MMDRigidBody.RigidBodyShape)r.ReadByte(),
                    Dimemsions = Vec3() * MMDSpace.Scale,
                    Position = MMDSpace.ToUnityPosition(Vec3()),
                    Rotation = MMDSpace.ToUnityEuler(Vec3()),
                    Mass = r.ReadSingle(),
                    TranslateDamp = r.ReadSingle(),
                    RotateDamp = r.ReadSingle(),
                    Restitution = r.ReadSingle(),
                    Friction = r.ReadSingle(),
                    Type = (MMDRigidBody.RigidBodyType)r.ReadByte()
                };
            }

            private Joint ReadJoint()
            {
                var j = new Joint { Name = Text(), NameEn = Text(), Type = r.ReadByte() };
                j.AssociatedRigidBodyIndex[0] = Index(rigidIndexSize);
                j.AssociatedRigidBodyIndex[1] = Index(rigidIndexSize);
                j.Position = MMDSpace.ToUnityPosition(Vec3());
                j.Rotation = MMDSpace.ToUnityEuler(Vec3());
                Limits(MMDSpace.ToUnityPosition(Vec3()), MMDSpace.ToUnityPosition(Vec3()), out j.PositionLowLimit, out j.PositionHiLimit);
                Limits(MMDSpace.ToUnityEuler(Vec3()), MMDSpace.ToUnityEuler(Vec3()), out j.RotationLowLimit, out j.RotationHiLimit);
                j.SpringTranslate = Vec3();
                j.SpringRotate = Vec3();
                return j;
            }

            // The turn swaps the ends of the negated axes.
            private static void Limits(Vector3 a, Vector3 b, out Vector3 low, out Vector3 high)
            {
                low = Vector3.Min(a, b);
                high = Vector3.Max(a, b);
            }

            private int Count()
            {
                var n = r.ReadInt32();
                if (n < 0 || n > r.BaseStream.Length)
                    throw new InvalidDataException("bad PMX count " + n);
                return n;
            }

            private string Text()
            {
                var length = r.ReadInt32();
                if (length < 0 || length > r.BaseStream.Length - r.BaseStream.Position)
                    throw new InvalidDataException("bad PMX text length " + length);
                return encoding.GetString(r.ReadBytes(length));
            }

            private int VertexIndex()
            {
                switch (vertexIndexSize)
                {
                    case 1: return r.ReadByte();
                    case 2: return r.ReadUInt16();
                    default: return r.ReadInt32();
                }
            }

            private int Index(int size)
            {
                switch (size)
                {
                    case 1: return r.ReadSByte();
                    case 2: return r.ReadInt16();
                    default: return r.ReadInt32();
                }
            }

            private Vector2 Vec2()
            {
                return new Vector2(r.ReadSingle(), r.ReadSingle());
            }

            private Vector3 Vec3()
            {
                return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            }

            private Vector4 Vec4()
            {
                return new Vector4(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            }

            private Color Color3()
            {
                return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            }

            private Color Color4()
            {
                return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            }
        }
    }
}
