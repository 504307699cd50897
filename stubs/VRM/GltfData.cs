// Stand-in for UniGLTF: GltfData, a parsed .glb (or .vrm) file: the GLB header, the JSON chunk and the BIN chunk, with
// accessor reading (strides, component types, normalised integers).
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UniGLTF
{
    public class GltfData
    {
        public const uint GlbMagic = 0x46546C67;
        public const uint JsonChunk = 0x4E4F534A;
        public const uint BinChunk = 0x004E4942;

        public string TargetPath { get; }
        /// <summary>
        /// In UniGLTF, Json is the JSON chunk's text and Bin is an ArraySegment&lt;byte&gt; over
        /// the file. This stub instead holds the parsed JObject and a separate byte array. An
        /// absent BIN chunk gives an empty array here.
        /// </summary>
        public JObject Json { get; }
        public byte[] Bin { get; }

        private GltfData(string path, JObject json, byte[] bin)
        {
            TargetPath = path;
            Json = json;
            Bin = bin ?? new byte[0];
        }

        public static GltfData Parse(string path, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 20)
                throw new InvalidDataException("not a glb file: " + path);
            if (BitConverter.ToUInt32(bytes, 0) != GlbMagic)
                throw new InvalidDataException("no glTF magic: " + path);
            if (BitConverter.ToUInt32(bytes, 4) != 2)
                throw new InvalidDataException("glTF version is not 2: " + path);
            var length = (int)Math.Min(BitConverter.ToUInt32(bytes, 8), (uint)bytes.Length);
            JObject json = null;
            byte[] bin = null;
            var pos = 12;
            while (pos + 8 <= length)
            {
                var chunkLength = (int)BitConverter.ToUInt32(bytes, pos);
                var chunkType = BitConverter.ToUInt32(bytes, pos + 4);
                pos += 8;
                if (chunkLength < 0 || pos + chunkLength > length)
                    throw new InvalidDataException("glb chunk overruns the file: " + path);
                if (chunkType == JsonChunk && json == null)
                    json = JObject.Parse(Encoding.UTF8.GetString(bytes, pos, chunkLength));
                else if (chunkType == BinChunk && bin == null)
                {
                    bin = new byte[chunkLength];
                    Buffer.BlockCopy(bytes, pos, bin, 0, chunkLength);
                }
                pos += (chunkLength + 3) & ~3;
            }
            if (json == null)
                throw new InvalidDataException("glb has no JSON chunk: " + path);
            return new GltfData(path, json, bin);
        }

        public JArray Array(string name)
        {
            return Json[name] as JArray ?? new JArray();
        }

        public byte[] GetBufferViewBytes(int index)
        {
            var view = (JObject)Array("bufferViews")[index];
            var offset = (int?)view["byteOffset"] ?? 0;
            var length = (int)view["byteLength"];
            var result = new byte[length];
            Buffer.BlockCopy(Bin, offset, result, 0, length);
            return result;
        }

        // The accessor's elements as floats, element by element (normalised integers become 0..1).
        public float[] ReadFloats(int index, out int width)
        {
            var accessor = (JObject)Array("accessors")[index];
            var count = (int)accessor["count"];
            width = Width((string)accessor["type"]);
            var componentType = (int)accessor["componentType"];
            var normalized = (bool?)accessor["normalized"] ?? false;
            var result = new float[count * width];
            if (accessor["bufferView"] == null)
                return result;
            var view = (JObject)Array("bufferViews")[(int)accessor["bufferView"]];
            var size = ComponentSize(componentType);
            var stride = (int?)view["byteStride"] ?? size * width;
            var start = ((int?)view["byteOffset"] ?? 0) + ((int?)accessor["byteOffset"] ?? 0);
            for (var i = 0; i < count; i++)
            {
                for (var c = 0; c < width; c++)
                {
                    var at = start + i * stride + c * size;
                    if (at + size > Bin.Length)
                        throw new InvalidDataException("accessor " + index + " overruns the BIN chunk");
                    result[i * width + c] = Component(componentType, at, normalized);
                }
            }
            return result;
        }

        public int[] ReadInts(int index)
        {
            var floats = ReadFloats(index, out _);
            var result = new int[floats.Length];
            for (var i = 0; i < floats.Length; i++)
                result[i] = (int)floats[i];
            return result;
        }

        private float Component(int type, int at, bool normalized)
        {
            switch (type)
            {
                case 5120: return normalized ? Math.Max((sbyte)Bin[at] / 127f, -1f) : (sbyte)Bin[at];
                case 5121: return normalized ? Bin[at] / 255f : Bin[at];
                case 5122: return normalized ? Math.Max(BitConverter.ToInt16(Bin, at) / 32767f, -1f) : BitConverter.ToInt16(Bin, at);
                case 5123: return normalized ? BitConverter.ToUInt16(Bin, at) / 65535f : BitConverter.ToUInt16(Bin, at);
                case 5125: return BitConverter.ToUInt32(Bin, at);
                case 5126: return BitConverter.ToSingle(Bin, at);
                default: throw new InvalidDataException("bad accessor component type " + type);
            }
        }

        private static int ComponentSize(int type)
        {
            switch (type)
            {
                case 5120:
                case 5121: return 1;
                case 5122:
                case 5123: return 2;
                default: return 4;
            }
        }

        private static int Width(string type)
        {
            switch (type)
            {
                case "SCALAR": return 1;
                case "VEC2": return 2;
                case "VEC3": return 3;
                case "VEC4": return 4;
                case "MAT2": return 4;
                case "MAT3": return 9;
                case "MAT4": return 16;
                default: throw new InvalidDataException("bad accessor type " + type);
            }
        }
    }
}
