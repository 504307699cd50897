// Stand-in for TriLib (TriLibCore): AssetLoader, AssetLoaderContext, AssetLoaderOptions and IContextualizedError. Binary
// glTF (.glb) models are really loaded, through the UniGLTF stand-in's importer; other formats (FBX, OBJ, ...) are not
// read here and end in onError.
using System;
using System.IO;
using System.Threading.Tasks;
using UniGLTF;
using UnityEngine;

namespace TriLibCore
{
    /// <summary>
    /// Empty in this stub: TriLib's loader options carry many settings, and none of them is read
    /// here.
    /// </summary>
    public class AssetLoaderOptions
    {
    }

    public class AssetLoaderContext
    {
        public string Filename;
        public AssetLoaderOptions Options;
        public GameObject WrapperGameObject;
        public GameObject RootGameObject;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
        object GetContext();
    }

    public static class AssetLoader
    {
        private class ContextualizedError : IContextualizedError
        {
            private readonly Exception inner;
            private readonly AssetLoaderContext context;

            public ContextualizedError(Exception inner, AssetLoaderContext context)
            {
                this.inner = inner;
                this.context = context;
            }

            public Exception GetInnerException()
            {
                return inner;
            }

            public object GetContext()
            {
                return context;
            }
        }

        public static AssetLoaderOptions CreateDefaultLoaderOptions()
        {
            return new AssetLoaderOptions();
        }

        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null)
        {
            var context = new AssetLoaderContext { Filename = path, Options = assetLoaderOptions ?? CreateDefaultLoaderOptions(), WrapperGameObject = wrapperGameObject };
            Run(context, () => File.ReadAllBytes(path), Path.GetExtension(path), onLoad, onMaterialsLoad, onProgress, onError);
            return context;
        }

        // The stream is read at once; loading finishes later, and the callbacks run on the main thread.
        public static AssetLoaderContext LoadModelFromStream(Stream stream, string filename, string fileExtension, Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad, Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError,
            GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            var context = new AssetLoaderContext { Filename = filename, Options = assetLoaderOptions ?? CreateDefaultLoaderOptions(), WrapperGameObject = wrapperGameObject };
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var bytes = buffer.ToArray();
            Run(context, () => bytes, fileExtension ?? Path.GetExtension(filename ?? ""), onLoad, onMaterialsLoad, onProgress, onError);
            return context;
        }

        private static async void Run(AssetLoaderContext context, Func<byte[]> read, string extension, Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad, Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError)
        {
            try
            {
                extension = (extension ?? "").TrimStart('.').ToLowerInvariant();
                if (extension != "glb")
                    throw new NotSupportedException("the TriLib stand-in reads only binary glTF (.glb), not ." + extension);
                // The file read and the parse both run on a worker thread, so a missing file, like
                // a format other than .glb, ends in onError rather than throwing to the caller.
                var data = await Task.Run(() => GltfData.Parse(context.Filename, read()));
                // Progress is reported at only two points here: 0.5 after parsing and 1 after
                // onLoad.
                onProgress?.Invoke(context, 0.5f);
                using (var importer = new ImporterContext(data))
                {
                    var instance = await importer.LoadAsync();
                    instance.ShowMeshes();
                    context.RootGameObject = instance.Root;
                }
                if (context.WrapperGameObject != null)
                    context.RootGameObject.transform.SetParent(context.WrapperGameObject.transform, false);
                onLoad?.Invoke(context);
                onProgress?.Invoke(context, 1f);
                // The importer has already built the materials, so onMaterialsLoad follows onLoad
                // at once; in TriLib it comes later, once textures and materials have loaded.
                onMaterialsLoad?.Invoke(context);
            }
            catch (Exception e)
            {
                if (onError == null)
                    Debug.LogError(e.ToString());
                else
                    onError(new ContextualizedError(e, context));
            }
        }
    }
}
