// Stand-in for Unity's engine: the UnityEngine.Rendering and UnityEngine.Experimental.Rendering namespaces, which the
// scripts name in usings only.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum TextureCreationFlags
    {
        None = 0,
        MipChain = 1
    }
}
