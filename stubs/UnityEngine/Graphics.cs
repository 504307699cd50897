// Stand-in for Unity's engine: Graphics, Gizmos, RenderSettings, RenderTexture and ComputeBuffer; nothing is drawn.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// This stub makes a new texture on each call and ignores the depth; Unity reuses pooled
        /// textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            DestroyImmediate(temp);
        }
    }

    // Holds the bytes that SetData puts in, for GetData to give back.
    public sealed class ComputeBuffer : IDisposable
    {
        private byte[] m_Bytes;

        /// <summary>
        /// This stub does not check count or stride, where Unity rejects a count or stride of zero
        /// or less.
        /// </summary>
        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
            m_Bytes = new byte[count * stride];
        }

        public int count { get; }

        public int stride { get; }

        public void SetData(Array data)
        {
            Copy(data, true);
        }

        public void GetData(Array data)
        {
            Copy(data, false);
        }

        private void Copy(Array data, bool into)
        {
            if (m_Bytes == null)
                throw new ObjectDisposedException(nameof(ComputeBuffer));
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                var size = Math.Min(m_Bytes.Length, data.Length * Marshal.SizeOf(data.GetType().GetElementType()));
                if (into)
                    Marshal.Copy(handle.AddrOfPinnedObject(), m_Bytes, 0, size);
                else
                    Marshal.Copy(m_Bytes, 0, handle.AddrOfPinnedObject(), size);
            }
            finally
            {
                handle.Free();
            }
        }

        public void Release()
        {
            m_Bytes = null;
        }

        public void Dispose()
        {
            Release();
        }
    }
}
