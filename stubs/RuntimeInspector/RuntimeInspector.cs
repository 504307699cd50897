// Stand-in for yasirkula's Runtime Inspector: its namespace, which the scripts name in a using.
using UnityEngine;

namespace RuntimeInspectorNamespace
{
    public class RuntimeInspector : MonoBehaviour
    {
    }
}
