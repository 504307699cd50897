// Stand-in for Unity's engine: the text child that Unity's input-field and dropdown templates carry.
namespace UnityEngine.UI
{
    internal static class UIFill
    {
        internal static T Own<T>(Component owner, T value, string name) where T : Component
        {
            if (value != null)
                return value;
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(owner.transform, false);
            return go.AddComponent<T>();
        }
    }
}
