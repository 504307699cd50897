// Stand-in for Unity's engine: Texture and Texture2D, holding their size and RGBA pixels; LoadImage and EncodeToPNG
// hand on to StbImageSharp and StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        private int m_Width;
        private int m_Height;

        protected Texture()
        {
        }

        /// <summary>
        /// Settable in this stub so that Texture2D can take the size of a loaded image.
        /// </summary>
        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
    }

    public class Texture2D : Texture
    {
        // RGBA, 4 bytes a pixel, bottom row first as in Unity.
        private byte[] m_Pixels;

        private Texture2D()
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The format and mip-chain flag are ignored: every texture here stores 4-byte RGBA, so an
        /// RGB24 or Alpha8 texture still holds and encodes alpha.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        private byte[] Pixels()
        {
            // Any change of width or height gives a new blank buffer, so the old pixels are lost.
            if (m_Pixels == null || m_Pixels.Length != width * height * 4)
                m_Pixels = new byte[width * height * 4];
            return m_Pixels;
        }

        // Decodes a PNG or JPG; the texture takes the image's size.
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0)
                return false;
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // The texture is left unchanged on failure here; Unity replaces it with a small
                // placeholder image.
                return false;
            }
            width = image.Width;
            height = image.Height;
            m_Pixels = Flip(image.Data, image.Width, image.Height);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(Flip(Pixels(), width, height), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        // Nothing is rendered, so the pixels read from the active render target are blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var pixels = Pixels();
            for (var y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, height); y++)
            {
                for (var x = Math.Max(destX, 0); x < Math.Min(destX + (int)source.width, width); x++)
                    Array.Clear(pixels, (y * width + x) * 4, 4);
            }
        }

        /// <summary>
        /// Nothing is uploaded, since the pixel array is the only copy; Unity sends the pixels to
        /// the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        private static byte[] Flip(byte[] rows, int width, int height)
        {
            var stride = width * 4;
            var flipped = new byte[rows.Length];
            for (var y = 0; y < height; y++)
                Buffer.BlockCopy(rows, y * stride, flipped, (height - 1 - y) * stride, stride);
            return flipped;
        }
    }
}
