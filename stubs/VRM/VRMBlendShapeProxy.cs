// Stand-in for UniVRM: VRMBlendShapeProxy, BlendShapeAvatar and BlendShapeClip, holding the named blend-shape groups
// of extensions.VRM.blendShapeMaster and the mesh blend shapes each one binds.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public enum BlendShapePreset
    {
        Unknown,
        Neutral,
        A,
        I,
        U,
        E,
        O,
        Blink,
        Joy,
        Angry,
        Sorrow,
        Fun,
        LookUp,
        LookDown,
        LookLeft,
        LookRight,
        Blink_L,
        Blink_R
    }

    [Serializable]
    public struct BlendShapeBinding
    {
        public string RelativePath;
        public int Index;
        public float Weight;
    }

    public class BlendShapeClip : ScriptableObject
    {
        public string BlendShapeName;
        public BlendShapePreset Preset;
        public BlendShapeBinding[] Values = new BlendShapeBinding[0];
        public bool IsBinary;
    }

    public class BlendShapeAvatar : ScriptableObject
    {
        public List<BlendShapeClip> Clips = new List<BlendShapeClip>();
    }

    /// <summary>
    /// Holds only the clip set, unlike UniVRM's proxy, which also takes clip values and applies
    /// them to the meshes; nothing here changes a blend shape.
    /// </summary>
    public class VRMBlendShapeProxy : MonoBehaviour
    {
        public BlendShapeAvatar BlendShapeAvatar;
    }
}
