// Stand-in for LibMMDBulletPhysics: MmdModelObject, which loads a PMX model through the LibMMD reader and builder, and
// MmdModelMotion, a plain component; no Bullet simulation runs.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LibMMD.Model;
using LibMMD.Reader;
using LibMMD.Unity3D;
using UnityEngine;

namespace LibMMDBulletPhysics.Unity3D
{
    public class MmdModelObject : MonoBehaviour
    {
        // Parsed models by file path.
        public static readonly Dictionary<string, RawMMDModel> cacheMMDModels = new Dictionary<string, RawMMDModel>();

        public static GameObject CreateGameObject(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<MmdModelObject>();
            return go;
        }

        // Without data the file is read. The object takes the file's name and an MMDModel with the built model.
        public async Task<bool> LoadModel(string file, byte[] data, bool meshSplit)
        {
            if (!cacheMMDModels.TryGetValue(file, out var raw))
            {
                raw = await Task.Run(() => PMXReader.Read(data ?? File.ReadAllBytes(file)));
                cacheMMDModels[file] = raw;
            }
            gameObject.name = Path.GetFileNameWithoutExtension(file);
            gameObject.AddComponent<MMDModel>().LoadModel(raw, Path.GetDirectoryName(file), meshSplit);
            return true;
        }
    }

    public class MmdModelMotion : MonoBehaviour
    {
        // Motion file bytes by path.
        public static readonly Dictionary<string, byte[]> cacheMMdMotions = new Dictionary<string, byte[]>();
    }
}
