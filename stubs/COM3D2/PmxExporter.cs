// Stand-in for COM3D2's ModelExportMMD: PmxExporter, which writes the given skinned meshes and their bones as a
// PMX 2.0 file <folder>/<name>.pmx.
using System.Collections.Generic;
using System.IO;
using PMXExport;
using UnityEngine;

namespace COM3D2.ModelExportMMD
{
    public class PmxExporter
    {
        private readonly string exportFolder;
        private readonly string modelName;
        private readonly string comment;

        public PmxExporter(string exportFolder, string name, string comment)
        {
            this.exportFolder = exportFolder;
            modelName = name;
            this.comment = comment;
        }

        // Returns the written file's path. The root is the renderers' Animator, or the first renderer's root.
        public string Export(List<SkinnedMeshRenderer> skins)
        {
            var first = skins.Find(s => s != null);
            var animator = first != null ? first.GetComponentInParent<Animator>(true) : null;
            var root = animator != null ? animator.transform : first != null ? first.transform.root : null;
            if (root == null)
                return null;
            var file = Path.Combine(exportFolder, modelName + ".pmx");
            return PmxFileWriter.Write(file, modelName, comment, root, skins, animator);
        }
    }
}
