// Stand-in for Unity's engine: the Preserve attribute, which the scripts name in a using only.
using System;

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute
    {
    }
}
