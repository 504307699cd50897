using System.IO;
using System.Threading.Tasks;
using TriLibCore;
using UnityEngine;

namespace Content.Scritps.Model
{
    /// <summary>
    /// Loads FBX and other TriLib formats at runtime.
    /// </summary>
    public static class TriLibCoreModelLoader
    {
        /// <summary>
        /// Without bytes the file at path is read. The model comes back once its materials are
        /// loaded, with an Animator, a TriModelLogicInstance and a CrossAnimPlayerDriver; a load
        /// error is thrown to the awaiting caller.
        /// </summary>
        public static Task<GameObject> LoadModel(string path, byte[] bytes)
        {
            var completion = new TaskCompletionSource<GameObject>();
            var options = AssetLoader.CreateDefaultLoaderOptions();
            void OnMaterialsLoad(AssetLoaderContext context)
            {
                var root = context.RootGameObject;
                root.name = Path.GetFileNameWithoutExtension(path);
                Util.AddMissingComponent<Animator>(root);
                root.AddComponent<TriModelLogicInstance>().Init();
                root.AddComponent<CrossAnimPlayerDriver>();
                completion.TrySetResult(root);
            }

            void OnError(IContextualizedError error)
            {
                completion.TrySetException(error.GetInnerException());
            }

            if (bytes != null)
            {
                AssetLoader.LoadModelFromStream(new MemoryStream(bytes), path, Path.GetExtension(path), null,
                    OnMaterialsLoad, null, OnError, null, options);
            }
            else
            {
                AssetLoader.LoadModelFromFile(path, null, OnMaterialsLoad, null, OnError, null, options);
            }

            return completion.Task;
        }
    }
}
