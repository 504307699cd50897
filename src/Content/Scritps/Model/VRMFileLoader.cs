using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UniGLTF;
using UnityEngine;
using VRM;
using VRMShaders;

namespace Content.Scritps.Model
{
    /// <summary>
    /// Loads .vrm models at runtime and writes skinned meshes back out as .vrm.
    /// </summary>
    public static class VRMFileLoader
    {
        /// <summary>
        /// Without bytes the file at path is read. The model comes back shown, with its renderers
        /// split per material by VRMLogicInstance and a CrossAnimPlayerDriver. A local file keeps
        /// the file's name; a VRoid Hub model (isLocalFile false, its file named by an id) is
        /// named after its meta title.
        /// </summary>
        public static async Task<RuntimeGltfInstance> ImportRuntime(string path, byte[] bytes, bool isLocalFile = true)
        {
            var instance = await VrmUtility.LoadBytesAsync(path, bytes);
            instance.ShowMeshes();
            var root = instance.gameObject;
            var meta = root.GetComponent<VRMMeta>();
            if (!isLocalFile && meta != null && meta.Meta != null && !string.IsNullOrEmpty(meta.Meta.Title))
            {
                root.name = meta.Meta.Title;
            }

            root.AddComponent<VRMLogicInstance>().Init();
            root.AddComponent<CrossAnimPlayerDriver>();
            return instance;
        }

        /// <summary>
        /// Writes the renderers with their avatar's bones, humanoid and meta as dir/fileName.vrm and
        /// gives that path. The avatar itself is left as it is: a clone holding only these
        /// renderers is exported, then destroyed.
        /// </summary>
        public static async Task<string> ExportSMRS(List<SkinnedMeshRenderer> skins, string dir, string fileName)
        {
            var clone = Util.CloneGameObjectOnlyWithSRM(skins);
            try
            {
                var data = VRMExporter.Export(new GltfExportSettings(), clone, new RuntimeTextureSerializer());
                Directory.CreateDirectory(dir);
                var path = Path.Combine(dir, fileName + ".vrm");
                await File.WriteAllBytesAsync(path, data.ToGlbBytes());
                return path;
            }
            finally
            {
                Object.Destroy(clone);
            }
        }
    }
}
