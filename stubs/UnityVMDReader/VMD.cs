// Stand-in for UnityVMDReader: VMD, the parsed .vmd file (motion, face, camera, light and self-shadow key frames).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace UnityVMDReader
{
    public class VMD
    {
        public enum VMDType
        {
            Motion,
            Face,
            Camera
        }

        public class BoneKeyFrame
        {
            public string Name;
            public int Frame;
            public Vector3 Position;
            public Quaternion Rotation;
            public byte[] Interpolation;
        }

        public class FaceKeyFrame
        {
            public string MorphName;
            public int Frame;
            public float Weight;
        }

        public class CameraKeyFrame
        {
            public int Frame;
            public float Distance;
            public Vector3 Position;
            public Vector3 Rotation;
            public byte[] Interpolation;
            public int Angle;
            public bool Perspective;
        }

        public class LightKeyFrame
        {
            public int Frame;
            public Color Color;
            public Vector3 Position;
        }

        public class SelfShadowKeyFrame
        {
            public int Frame;
            public int Mode;
            public float Distance;
        }

        public string Header;
        public string ModelName;
        public readonly List<BoneKeyFrame> BoneKeyFrames = new List<BoneKeyFrame>();
        public readonly List<FaceKeyFrame> FaceKeyFrames = new List<FaceKeyFrame>();
        public readonly List<CameraKeyFrame> CameraKeyFrames = new List<CameraKeyFrame>();
        public readonly List<LightKeyFrame> LightKeyFrames = new List<LightKeyFrame>();
        public readonly List<SelfShadowKeyFrame> SelfShadowKeyFrames = new List<SelfShadowKeyFrame>();

        private static readonly Encoding ShiftJis;

        static VMD()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ShiftJis = Encoding.GetEncoding(932);
        }

        // A camera file is named "カメラ・照明" and holds no bone frames; a face file holds only morph frames.
        public VMDType Type
        {
            get
            {
                if (BoneKeyFrames.Count == 0 && (CameraKeyFrames.Count > 0 || ModelName == "カメラ・照明"))
                    return VMDType.Camera;
                if (BoneKeyFrames.Count == 0 && FaceKeyFrames.Count > 0)
                    return VMDType.Face;
                return VMDType.Motion;
            }
        }

        // The last key frame of any kind.
        public int LastFrame
        {
            get
            {
                var last = 0;
                foreach (var f in BoneKeyFrames) last = Math.Max(last, f.Frame);
                foreach (var f in FaceKeyFrames) last = Math.Max(last, f.Frame);
                foreach (var f in CameraKeyFrames) last = Math.Max(last, f.Frame);
                return last;
            }
        }

        public VMD(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                Header = ReadString(reader, 30);
                if (!Header.StartsWith("Vocaloid Motion Data"))
                    throw new InvalidDataException("not a VMD file");
                // Version 0002 gives the model name 20 bytes, the older "file" version 10.
                ModelName = ReadString(reader, Header.StartsWith("Vocaloid Motion Data 0002") ? 20 : 10);

                var count = reader.ReadUInt32();
                for (var i = 0; i < count; i++)
                {
                    BoneKeyFrames.Add(new BoneKeyFrame
                    {
                        Name = ReadString(reader, 15),
                        Frame = (int)reader.ReadUInt32(),
                        Position = ReadVector3(reader),
                        Rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
                        Interpolation = reader.ReadBytes(64)
                    });
                }

                if (!More(reader)) return;
                count = reader.ReadUInt32();
                for (var i = 0; i < count; i++)
                {
                    FaceKeyFrames.Add(new FaceKeyFrame
                    {
                        MorphName = ReadString(reader, 15),
                        Frame = (int)reader.ReadUInt32(),
                        Weight = reader.ReadSingle()
                    });
                }

                if (!More(reader)) return;
                count = reader.ReadUInt32();
                for (var i = 0; i < count; i++)
                {
                    CameraKeyFrames.Add(new CameraKeyFrame
                    {
                        Frame = (int)reader.ReadUInt32(),
                        Distance = reader.ReadSingle(),
                        Position = ReadVector3(reader),
                        Rotation = ReadVector3(reader),
                        Interpolation = reader.ReadBytes(24),
                        Angle = (int)reader.ReadUInt32(),
                        Perspective = reader.ReadByte() == 0
                    });
                }

                if (!More(reader)) return;
                count = reader.ReadUInt32();
                for (var i = 0; i < count; i++)
                {
                    var frame = (int)reader.ReadUInt32();
                    var c = ReadVector3(reader);
                    LightKeyFrames.Add(new LightKeyFrame { Frame = frame, Color = new Color(c.x, c.y, c.z), Position = ReadVector3(reader) });
                }

                if (!More(reader)) return;
                count = reader.ReadUInt32();
                for (var i = 0; i < count; i++)
                {
                    SelfShadowKeyFrames.Add(new SelfShadowKeyFrame
                    {
                        Frame = (int)reader.ReadUInt32(),
                        Mode = reader.ReadByte(),
                        Distance = reader.ReadSingle()
                    });
                }
            }
        }

        private static bool More(BinaryReader reader)
        {
            return reader.BaseStream.Length - reader.BaseStream.Position >= 4;
        }

        private static Vector3 ReadVector3(BinaryReader reader)
        {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        // Shift-JIS, ended by the first zero byte.
        private static string ReadString(BinaryReader reader, int length)
        {
            var bytes = reader.ReadBytes(length);
            if (bytes.Length < length)
                throw new EndOfStreamException();
            var end = Array.IndexOf(bytes, (byte)0);
            return ShiftJis.GetString(bytes, 0, end < 0 ? length : end);
        }
    }
}
