// Stand-in for Keiwando's NativeFileSO: the component that hands files opened by other apps to NativeFileSOMobile.
using UnityEngine;

namespace Keiwando.NFSO
{
    public class NativeFileSOUnityEvent : MonoBehaviour
    {
    }
}
