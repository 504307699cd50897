// Stand-in for UnityVMDReader: VMDReader, which reads a .vmd file, keeps parsed files in a cache and samples the key
// frames of each bone, morph and the camera at a given frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityVMDReader
{
    public class VMDReader
    {
        // Parsed files by path.
        public static readonly Dictionary<string, VMDReader> cacheMMDModels = new Dictionary<string, VMDReader>();

        public readonly VMD RawVMD;
        public readonly int FrameCount;
        internal readonly Dictionary<string, List<VMD.BoneKeyFrame>> boneFrames = new Dictionary<string, List<VMD.BoneKeyFrame>>();
        internal readonly Dictionary<string, List<VMD.FaceKeyFrame>> faceFrames = new Dictionary<string, List<VMD.FaceKeyFrame>>();
        internal readonly List<VMD.CameraKeyFrame> cameraFrames;

        public VMDReader(byte[] data)
        {
            RawVMD = new VMD(data);
            FrameCount = RawVMD.LastFrame;
            foreach (var f in RawVMD.BoneKeyFrames)
            {
                if (!boneFrames.TryGetValue(f.Name, out var list))
                    boneFrames[f.Name] = list = new List<VMD.BoneKeyFrame>();
                list.Add(f);
            }
            foreach (var list in boneFrames.Values)
                list.Sort((a, b) => a.Frame.CompareTo(b.Frame));
            foreach (var f in RawVMD.FaceKeyFrames)
            {
                if (!faceFrames.TryGetValue(f.MorphName, out var list))
                    faceFrames[f.MorphName] = list = new List<VMD.FaceKeyFrame>();
                list.Add(f);
            }
            foreach (var list in faceFrames.Values)
                list.Sort((a, b) => a.Frame.CompareTo(b.Frame));
            cameraFrames = new List<VMD.CameraKeyFrame>(RawVMD.CameraKeyFrames);
            cameraFrames.Sort((a, b) => a.Frame.CompareTo(b.Frame));
        }

        // The cached reader of the path, or a new one from the bytes (the file's own bytes when none are given).
        public static VMDReader Load(string path, byte[] data)
        {
            if (path != null && cacheMMDModels.TryGetValue(path, out var cached))
                return cached;
            var reader = new VMDReader(data ?? File.ReadAllBytes(path));
            if (path != null)
                cacheMMDModels[path] = reader;
            return reader;
        }

        public static VMD.VMDType GetVMDType(string path)
        {
            return Load(path, null).RawVMD.Type;
        }

        // Position and rotation of a bone at the frame, with the key frames' bezier curves; false if the bone has none.
        internal bool SampleBone(string name, float frame, out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            if (!boneFrames.TryGetValue(name, out var list) || list.Count == 0)
                return false;
            var i = Upper(list, frame, f => f.Frame);
            if (i == 0)
            {
                position = list[0].Position;
                rotation = list[0].Rotation;
                return true;
            }
            if (i == list.Count)
            {
                position = list[i - 1].Position;
                rotation = list[i - 1].Rotation;
                return true;
            }
            var a = list[i - 1];
            var b = list[i];
            var t = (frame - a.Frame) / (b.Frame - a.Frame);
            var ip = b.Interpolation;
            position = new Vector3(
                Mathf.LerpUnclamped(a.Position.x, b.Position.x, Bezier(ip, 0, t)),
                Mathf.LerpUnclamped(a.Position.y, b.Position.y, Bezier(ip, 1, t)),
                Mathf.LerpUnclamped(a.Position.z, b.Position.z, Bezier(ip, 2, t)));
            rotation = Quaternion.Slerp(a.Rotation, b.Rotation, Bezier(ip, 3, t));
            return true;
        }

        internal bool SampleMorph(string name, float frame, out float weight)
        {
            weight = 0f;
            if (!faceFrames.TryGetValue(name, out var list) || list.Count == 0)
                return false;
            var i = Upper(list, frame, f => f.Frame);
            if (i == 0)
                weight = list[0].Weight;
            else if (i == list.Count)
                weight = list[i - 1].Weight;
            else
                weight = Mathf.Lerp(list[i - 1].Weight, list[i].Weight, (frame - list[i - 1].Frame) / (list[i].Frame - list[i - 1].Frame));
            return true;
        }

        internal bool SampleCamera(float frame, out VMD.CameraKeyFrame sample)
        {
            sample = null;
            if (cameraFrames.Count == 0)
                return false;
            var i = Upper(cameraFrames, frame, f => f.Frame);
            if (i == 0 || i == cameraFrames.Count)
            {
                sample = cameraFrames[i == 0 ? 0 : i - 1];
                return true;
            }
            var a = cameraFrames[i - 1];
            var b = cameraFrames[i];
            // Key frames one apart are a cut.
            if (b.Frame - a.Frame <= 1)
            {
                sample = a;
                return true;
            }
            var t = (frame - a.Frame) / (b.Frame - a.Frame);
            sample = new VMD.CameraKeyFrame
            {
                Frame = Mathf.FloorToInt(frame),
                Distance = Mathf.Lerp(a.Distance, b.Distance, t),
                Position = Vector3.Lerp(a.Position, b.Position, t),
                Rotation = Vector3.Lerp(a.Rotation, b.Rotation, t),
                Angle = Mathf.RoundToInt(Mathf.Lerp(a.Angle, b.Angle, t)),
                Perspective = a.Perspective
            };
            return true;
        }

        // Index of the first key frame after the frame.
        private static int Upper<T>(List<T> list, float frame, Func<T, int> key)
        {
            int lo = 0, hi = list.Count;
            while (lo < hi)
            {
                var mid = (lo + hi) / 2;
                if (key(list[mid]) <= frame)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        // The bone curve of one channel: control points (x1, y1) (x2, y2) at bytes c, c+4, c+8, c+12, over 0..127.
        private static float Bezier(byte[] ip, int c, float x)
        {
            if (ip == null || ip.Length < 16)
                return x;
            float x1 = ip[c] / 127f, y1 = ip[c + 4] / 127f, x2 = ip[c + 8] / 127f, y2 = ip[c + 12] / 127f;
            float lo = 0f, hi = 1f, t = x;
            for (var i = 0; i < 20; i++)
            {
                t = (lo + hi) * 0.5f;
                var bx = Cubic(x1, x2, t);
                if (Mathf.Abs(bx - x) < 1e-5f)
                    break;
                if (bx < x)
                    lo = t;
                else
                    hi = t;
            }
            return Cubic(y1, y2, t);
        }

        private static float Cubic(float p1, float p2, float t)
        {
            var s = 1f - t;
            return 3f * s * s * t * p1 + 3f * s * t * t * p2 + t * t * t;
        }
    }
}
