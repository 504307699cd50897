using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// The stage's avatar places, in slot order; each avatar of a team stands under its root.
    /// </summary>
    public class StageRootPart : MonoBehaviour
    {
        public Transform[] roots;
    }
}
