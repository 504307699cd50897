using UnityEngine;

/// <summary>
/// Copies the skinned mesh's shared mesh once in Start; the collider stays at that mesh and does
/// not follow the animated skin.
/// </summary>
[RequireComponent(typeof(MeshCollider))]
public class AutoBindMeshCollider : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<MeshCollider>().sharedMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
