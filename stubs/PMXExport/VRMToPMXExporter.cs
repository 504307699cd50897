// Stand-in for PMXExport: VRMToPMXExporter, the component that writes the avatar it sits on (its skinned meshes, bones
// and humanoid) as a PMX 2.0 file.
using System.IO;
using UnityEngine;

namespace PMXExport
{
    public class VRMToPMXExporter : MonoBehaviour
    {
        public string ExportedPath { get; private set; }

        // A path ending in .pmx is the file; any other path is the folder that gets <object name>.pmx.
        public void Init(string savePath)
        {
            var file = savePath.EndsWith(".pmx", System.StringComparison.OrdinalIgnoreCase)
                ? savePath
                : Path.Combine(savePath, gameObject.name + ".pmx");
            ExportedPath = PmxFileWriter.Write(file, gameObject.name, "Exported from " + gameObject.name, transform,
                GetComponentsInChildren<SkinnedMeshRenderer>(true), GetComponent<Animator>());
            Debug.Log("PMX exported: " + ExportedPath);
        }
    }
}
