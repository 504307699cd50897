// Stand-in for Popcron's Gizmos: the component that draws the runtime gizmos; it draws nothing.
using UnityEngine;

namespace Popcron
{
    public class GizmosInstance : MonoBehaviour
    {
    }
}
