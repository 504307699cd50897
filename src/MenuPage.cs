using UnityEngine;

/// <summary>
/// The menu page that the girlfriend chat page opens; it has no behaviour of its own.
/// </summary>
public class MenuPage : MonoBehaviour
{
}
