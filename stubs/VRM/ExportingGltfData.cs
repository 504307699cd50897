// Stand-in for UniGLTF: GltfExportSettings and ExportingGltfData, the glTF JSON and binary buffer being written, and
// their GLB container.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UniGLTF
{
    /// <summary>
    /// UniGLTF's GltfExportSettings carries export options; this stub class has none, so nothing
    /// about an export can be set through it.
    /// </summary>
    public class GltfExportSettings
    {
    }

    public class ExportingGltfData
    {
        /// <summary>
        /// UniGLTF keeps the document being exported as its typed glTF model; this stub keeps it as
        /// a raw JObject that callers fill by hand, with no schema behind it.
        /// </summary>
        public JObject Json { get; } = new JObject();
        private readonly MemoryStream bin = new MemoryStream();

        public JArray Array(string name)
        {
            if (!(Json[name] is JArray a))
                Json[name] = a = new JArray();
            return a;
        }

        // A 4-byte aligned buffer view; returns its index.
        public int AddBufferView(byte[] bytes, int? target = null)
        {
            while (bin.Length % 4 != 0)
                bin.WriteByte(0);
            var view = new JObject { ["buffer"] = 0, ["byteOffset"] = bin.Length, ["byteLength"] = bytes.Length };
            if (target != null)
                view["target"] = target.Value;
            bin.Write(bytes, 0, bytes.Length);
            var views = Array("bufferViews");
            views.Add(view);
            return views.Count - 1;
        }

        public int AddAccessor(float[] values, string type, bool minMax = false)
        {
            var width = type == "SCALAR" ? 1 : type == "VEC2" ? 2 : type == "VEC3" ? 3 : type == "VEC4" ? 4 : 16;
            var bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            var accessor = new JObject
            {
                ["bufferView"] = AddBufferView(bytes, type == "MAT4" ? (int?)null : 34962),
                ["componentType"] = 5126,
                ["count"] = values.Length / width,
                ["type"] = type
            };
            if (minMax && values.Length >= width)
            {
                var min = new JArray();
                var max = new JArray();
                for (var c = 0; c < width; c++)
                {
                    float lo = float.MaxValue, hi = float.MinValue;
                    for (var i = c; i < values.Length; i += width)
                    {
                        lo = Math.Min(lo, values[i]);
                        hi = Math.Max(hi, values[i]);
                    }
                    min.Add(lo);
                    max.Add(hi);
                }
                accessor["min"] = min;
                accessor["max"] = max;
            }
            var accessors = Array("accessors");
            accessors.Add(accessor);
            return accessors.Count - 1;
        }

        // Unsigned ints for indices (target 34963), unsigned shorts for joints.
        public int AddAccessor(int[] values, string type, bool indices)
        {
            var width = type == "SCALAR" ? 1 : 4;
            byte[] bytes;
            int componentType;
            if (indices)
            {
                bytes = new byte[values.Length * 4];
                Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
                componentType = 5125;
            }
            else
            {
                bytes = new byte[values.Length * 2];
                for (var i = 0; i < values.Length; i++)
                    BitConverter.GetBytes((ushort)values[i]).CopyTo(bytes, i * 2);
                componentType = 5123;
            }
            var accessors = Array("accessors");
            accessors.Add(new JObject
            {
                ["bufferView"] = AddBufferView(bytes, indices ? 34963 : 34962),
                ["componentType"] = componentType,
                ["count"] = values.Length / width,
                ["type"] = type
            });
            return accessors.Count - 1;
        }

        public byte[] ToGlbBytes()
        {
            while (bin.Length % 4 != 0)
                bin.WriteByte(0);
            Json["buffers"] = new JArray { new JObject { ["byteLength"] = bin.Length } };
            var json = Encoding.UTF8.GetBytes(Json.ToString(Formatting.None));
            var jsonLength = (json.Length + 3) & ~3;
            var binBytes = bin.ToArray();
            var total = 12 + 8 + jsonLength + (binBytes.Length > 0 ? 8 + binBytes.Length : 0);
            using (var output = new MemoryStream(total))
            using (var w = new BinaryWriter(output))
            {
                w.Write(GltfData.GlbMagic);
                w.Write(2u);
                w.Write((uint)total);
                w.Write((uint)jsonLength);
                w.Write(GltfData.JsonChunk);
                w.Write(json);
                for (var i = json.Length; i < jsonLength; i++)
                    w.Write((byte)0x20);
                if (binBytes.Length > 0)
                {
                    w.Write((uint)binBytes.Length);
                    w.Write(GltfData.BinChunk);
                    w.Write(binBytes);
                }
                w.Flush();
                return output.ToArray();
            }
        }
    }
}
