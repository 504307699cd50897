// Stand-in for Unity's engine: the Profiler, which the scripts name in a using only.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
