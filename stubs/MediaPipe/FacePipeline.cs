// Stand-in for MediaPipe FaceMesh: the face and eye landmark pipeline, fed with landmark frames from a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace MediaPipe.FaceMesh
{
    // Each ProcessImage takes the next frame of the file that FACE_LANDMARKS_FILE names (default: the sample
    // beside this library), looping at its end. A frame is one line of at least 468 face-mesh vertices, x y z
    // each, separated by spaces or commas; lines starting with # are skipped.
    public class FacePipeline : IDisposable
    {
        private const int FaceVertexCount = 468;
        private const string FileVariable = "FACE_LANDMARKS_FILE";

        // Face-mesh eye points: outer corner, upper lid (outer to inner), inner corner, lower lid (inner to outer).
        private static readonly int[] s_eyeL = { 130, 160, 159, 158, 133, 153, 145, 144 };
        private static readonly int[] s_eyeR = { 263, 387, 386, 385, 362, 380, 374, 373 };

        private readonly List<Vector4[]> _frames = new List<Vector4[]>();
        private int _next;
        private Vector4[] _face = new Vector4[FaceVertexCount];
        private ComputeBuffer _refined;

        public FacePipeline(ResourceSet resources)
        {
            var path = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "MediaPipe", "face_landmarks_sample.txt");
            if (File.Exists(path))
                Load(path);
            if (_frames.Count == 0)
                Debug.LogWarning("face pipeline: no landmark frames in " + path);
            LandmarkDetectorEyeL = new EyeLandmarkDetector();
            LandmarkDetectorEyeR = new EyeLandmarkDetector();
            _refined = new ComputeBuffer(FaceVertexCount, sizeof(float) * 4);
        }

        public IEnumerable<Vector4> FilterFaceVertexArray
        {
            get { return _face; }
        }

        public EyeLandmarkDetector LandmarkDetectorEyeL { get; }

        public EyeLandmarkDetector LandmarkDetectorEyeR { get; }

        public ComputeBuffer RefinedFaceVertexBuffer
        {
            get { return _refined; }
        }

        public void ProcessImage(Texture image)
        {
            if (_frames.Count == 0 || _refined == null)
                return;
            _face = _frames[_next];
            _next = (_next + 1) % _frames.Count;
            LandmarkDetectorEyeL.Detect(_face, s_eyeL);
            LandmarkDetectorEyeR.Detect(_face, s_eyeR);
            _refined.SetData(_face);
        }

        public void Dispose()
        {
            _refined?.Release();
            _refined = null;
        }

        private void Load(string path)
        {
            var n = 0;
            foreach (var line in File.ReadLines(path))
            {
                n++;
                var text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                    continue;
                var parts = text.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length % 3 != 0 || parts.Length < FaceVertexCount * 3)
                {
                    Debug.LogWarning("face pipeline: " + path + ":" + n + " holds " + parts.Length + " numbers, not x y z of at least " + FaceVertexCount + " vertices");
                    continue;
                }
                var frame = new Vector4[parts.Length / 3];
                for (var i = 0; i < frame.Length; i++)
                {
                    frame[i] = new Vector4(
                        float.Parse(parts[3 * i], CultureInfo.InvariantCulture),
                        float.Parse(parts[3 * i + 1], CultureInfo.InvariantCulture),
                        float.Parse(parts[3 * i + 2], CultureInfo.InvariantCulture),
                        1f);
                }
                _frames.Add(frame);
            }
        }
    }

    // One eye's 76 landmarks, taken from the face mesh: the lid contour (16, from the outer corner over the upper lid),
    // three wider rings around it (48), the brow arc (7) and the iris (5, centre first).
    public class EyeLandmarkDetector
    {
        private const int VertexCount = 76;

        private readonly Vector4[] _vertices = new Vector4[VertexCount];

        public IEnumerable<Vector4> VertexArray
        {
            get { return _vertices; }
        }

        // Mean of the three lid gaps, in the image plane.
        public float GetHeight()
        {
            return (Gap(2, 14) + Gap(4, 12) + Gap(6, 10)) / 3f;
        }

        // Corner to corner, in the image plane.
        public float GetWidth()
        {
            return Gap(0, 8);
        }

        private float Gap(int a, int b)
        {
            return Vector2.Distance(_vertices[a], _vertices[b]);
        }

        internal void Detect(Vector4[] face, int[] eye)
        {
            for (var k = 0; k < 8; k++)
            {
                _vertices[2 * k] = face[eye[k]];
                _vertices[2 * k + 1] = Vector4.Lerp(face[eye[k]], face[eye[(k + 1) % 8]], 0.5f);
            }
            var centre = Vector4.zero;
            for (var i = 0; i < 16; i++)
                centre += _vertices[i] / 16f;
            var scales = new[] { 1.3f, 1.6f, 1.9f };
            for (var r = 0; r < scales.Length; r++)
            {
                for (var i = 0; i < 16; i++)
                    _vertices[16 * (r + 1) + i] = centre + (_vertices[i] - centre) * scales[r];
            }
            for (var i = 0; i < 7; i++)
                _vertices[64 + i] = centre + (_vertices[i + 1] - centre) * 2.2f;
            var radius = GetWidth() * 0.2f;
            _vertices[71] = centre;
            _vertices[72] = centre + new Vector4(radius, 0f, 0f, 0f);
            _vertices[73] = centre + new Vector4(0f, radius, 0f, 0f);
            _vertices[74] = centre - new Vector4(radius, 0f, 0f, 0f);
            _vertices[75] = centre - new Vector4(0f, radius, 0f, 0f);
        }
    }
}
