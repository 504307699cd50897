// Stand-in for Unity's engine: VisualElement, which the scripts name in a using only.
namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }
}
