// Stand-in for VRMShaders: ITextureSerializer and RuntimeTextureSerializer, which gives a texture's PNG bytes for
// export.
using UnityEngine;

namespace VRMShaders
{
    public interface ITextureSerializer
    {
        (byte[] bytes, string mime) ExportBytesWithMime(Texture texture);
    }

    public class RuntimeTextureSerializer : ITextureSerializer
    {
        public (byte[] bytes, string mime) ExportBytesWithMime(Texture texture)
        {
            if (texture is Texture2D t2d)
                return (t2d.EncodeToPNG(), "image/png");
            return (new Texture2D(texture.width, texture.height).EncodeToPNG(), "image/png");
        }
    }
}
