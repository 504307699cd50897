// Stand-in for Unity's engine: Assert, which the scripts name in a using only.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
