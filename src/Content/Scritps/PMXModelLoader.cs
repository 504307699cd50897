using System;
using System.IO;
using System.Threading.Tasks;
using LibMMD.Reader;
using LibMMD.Unity3D;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Builds a PMX model: the file is parsed off the main thread, then MMDModel makes the bones,
    /// meshes and Animator under a new root named after the file. Textures are looked up beside
    /// the file.
    /// </summary>
    public static class PMXModelLoader
    {
        /// <summary>
        /// Without datas the file is read. onLoad gets the built model before the root is returned,
        /// so physics can be attached to its bones.
        /// </summary>
        public static async Task<Transform> LoadPMXModelData(string file, byte[] datas, bool meshSplit = false,
            Action<MMDModel> onLoad = null)
        {
            var raw = await Task.Run(() => PMXReader.Read(datas ?? File.ReadAllBytes(file)));
            var go = new GameObject(Path.GetFileNameWithoutExtension(file));
            var model = go.AddComponent<MMDModel>();
            model.LoadModel(raw, Path.GetDirectoryName(file), meshSplit);
            onLoad?.Invoke(model);
            return go.transform;
        }

        public static Task<Transform> LoadPMXModelTrans(string path, bool meshSplit = false)
        {
            return LoadPMXModelData(path, null, meshSplit);
        }
    }
}
