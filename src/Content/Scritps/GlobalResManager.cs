/*
 * Caches loaded assets for the whole program: animation clips and textures by path, pooled
 * GameObject templates by resource URL, and VRoid character models by name.
 * DebugSetting.cacheAvatar gates pooling: with it off, returned objects are still hidden and
 * parked under the pool root, but nothing is stored or handed back. LoadFile picks a model loader
 * by file extension, and LoadSceneResItemDir loads every PMX file in a scene folder.
 * ReleaseCacheData empties several loader caches and then drops every pool whose CanReleaseClear
 * reports true.
 */
using System;
using Content.Scritps.Model;
using Popcron;
using Pixiv.VroidSdk.Api.DataModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Content;
using UnityEngine;
using UnityEngine.Profiling;
using Pixiv.VroidSdk.Api;
using VRoidSDK.Examples.Core.View.Cache;
using VRoidSDK.Examples.Core.View;

namespace Content.Scritps
{
    /** 全局资源管理器 */
    public class GlobalResManager
    {
        static GlobalResManager _instance;
        public static GlobalResManager Instance
        {
            get
            {
                if (_instance == null){ _instance = new GlobalResManager();}
                return _instance;
            }
        }
        public Dictionary<string, AnimationClip> cacheAnimName = new Dictionary<string, AnimationClip>();
        public Dictionary<string, Texture2D> cacheTextures = new Dictionary<string, Texture2D>();

        /** 池化对象 */
        private Dictionary<string, PoolTmplateGameobject> cacheObjects = new Dictionary<string, PoolTmplateGameobject>();
        
        public void PoolDestroy(GameObject root, string resUrl)
        {
            // Hiding and reparenting happen before the cacheAvatar check, so even with caching off
            // the object stays alive under PoolRoot.
            root.SetActive(false);
            root.transform.SetParent(VRMInstanceCtrl.Instance.PoolRoot.transform);
            if (!DebugSetting.cacheAvatar)
            {
                return;
            }

            PoolTmplateGameobject poolTmplateGameobject ;
            if (cacheObjects.TryGetValue(resUrl, out poolTmplateGameobject))
            {
                poolTmplateGameobject.PoolDestroy(root);
                return;
            }

            // When no pool exists for this URL yet, the returned object itself becomes the
            // template of a new pool and is then handed to that pool.
            poolTmplateGameobject = new PoolTmplateGameobject(root, resUrl);
            cacheObjects.Add(resUrl, poolTmplateGameobject);
            poolTmplateGameobject.PoolDestroy(root);
        }


        public bool TryGetPoolGameObject(string resUrl, out GameObject go)
        {
            if (!DebugSetting.cacheAvatar)
            {
                go = null;
                return false;
            }
            
            PoolTmplateGameobject poolTmplateGameobject ;
            if (cacheObjects.TryGetValue(resUrl, out poolTmplateGameobject))
            {
                // True means only that a pool exists for the URL; the value of go is whatever the
                // pool's TryGetValue returns.
                go = poolTmplateGameobject.TryGetValue();
                return true;
            }
            
            go = null;
            return false;
        }

        /// <summary>
        /// 注册一个模板
        /// </summary>
        /// <param name="resUrl"> 模板唯一值 </param>
        /// <param name="go"> 模板资源 </param>
        public void RegisterPoolSource(string resUrl, GameObject go)
        {
            if(!DebugSetting.cacheAvatar)
            {
                return;
            }
            
            PoolTmplateGameobject poolTmplateGameobject ;
            // Only the first template registered for a URL is kept; later calls with the same URL
            // are ignored.
            if (!cacheObjects.TryGetValue(resUrl, out poolTmplateGameobject))
            {
                poolTmplateGameobject = new PoolTmplateGameobject(go, resUrl);
                cacheObjects.Add(resUrl, poolTmplateGameobject);
            }
        }

        public bool HasPoolSource(string resUrl)
        {
            // Reads the dictionary directly, without the cacheAvatar check that the other pool
            // methods make.
            return cacheObjects.ContainsKey(resUrl);
        }
        

        /// <summary>
        /// 加载一个场景所有PMX资源到一个Scene 节点
        /// </summary>
        /// <returns></returns>
        public async Task<GameObject> LoadSceneResItemDir(ResItem resItem)
        {
            GameObject scene = new GameObject(resItem.name);
            string currentDirectory = resItem.fullResUrl;
            // A missing folder is logged and yields an empty GameObject named after the item, not
            // null or an exception.
            if (!Directory.Exists(resItem.fullResUrl))
            {
                Debug.LogError(resItem.fullResUrl + " is not exist");
                return scene;
            }

            // Subfolders are searched too. Each file is awaited in turn, so files load one after
            // another and each is parented under the scene root as soon as it is ready.
            var filesInDirectory = Directory.GetFiles(currentDirectory, "*.pmx", SearchOption.AllDirectories);

            foreach (var file in filesInDirectory)
            {
                var instance = await LoadScenePMX(file);
                instance.transform.SetParent(scene.transform);
                Util.ResetTrans(instance.transform);
            }


            return scene;
        }

        private async Task<GameObject> LoadScenePMX(string file)
        {
            return (await LogicPMXModelLoader.LoadPMXModel(file, false)).gameObject;
        }


        public void ReleaseCacheData()
        {
            LibMMDBulletPhysics.Unity3D.MmdModelObject.cacheMMDModels.Clear();
            LibMMDBulletPhysics.Unity3D.MmdModelMotion.cacheMMdMotions.Clear();
            UnityVMDReader.VMDReader.cacheMMDModels.Clear();
            WaveLoader.WaveLoader.clips.Clear();
            
            ReleaseUnusedCacheObject();
        }

        public void ReleaseUnusedCacheObject()
        {
            List<PoolTmplateGameobject> list = new List<PoolTmplateGameobject>();
            // Values are copied into a list first, because removing from the dictionary while
            // enumerating its Values would throw InvalidOperationException.
            list.AddRange(cacheObjects.Values);
            foreach (var poolTmplateGameobject in list)
            {
                if (poolTmplateGameobject.CanReleaseClear())
                {
                    cacheObjects.Remove(poolTmplateGameobject.GetKey());
                    // The pool leaves the dictionary, under the key the pool itself reports,
                    // before its objects are released.
                    poolTmplateGameobject.ReleaseCacheObject();
                }
            }
        }


        public void RegisterTexture2D(Texture2D head, string resItemFullHeadResUrl)
        {
            // The first texture registered for a path wins; a later one for the same path is not
            // stored.
            if (!cacheTextures.ContainsKey(resItemFullHeadResUrl))
            {
                cacheTextures.Add(resItemFullHeadResUrl, head);
            }
        }

        /// <summary>
        /// onCall 可能返回nil
        /// </summary>
        /// <returns></returns>
        public async void TryGetTexture2D(string fullHeadRes, bool isInner, Action<Texture2D> onCall)
        {
            // A null or empty path calls back at once with null.
            if (string.IsNullOrEmpty(fullHeadRes))
            {
                onCall.Invoke(null);
                return;
            }
            Texture2D texture;
            // A cache hit is used without loading. On a miss, inner paths go through
            // Resources.Load and outer paths through ReturnOutImage, which stores what it loads in
            // cacheTextures.
            if (!cacheTextures.TryGetValue(fullHeadRes, out texture))
            {
                if(isInner)
                {
                    texture = Resources.Load<Texture2D>(fullHeadRes);
                }
                else
                {
                    texture = await ReturnOutImage(fullHeadRes);
                }
            }
            onCall(texture);
        }

        /// <summary>
        /// 传入的图片有可能没找到，特殊问题，请提示
        /// </summary>
        /// <param name="fullHeadRes"></param>
        /// <returns></returns>
        public async Task<Texture2D> ReturnOutImage(string fullHeadRes)
        {
            if (!File.Exists(fullHeadRes))
            {
                return null;
            }
            
            Texture2D texture;
            // The cache is checked after the awaited read. If another call cached the same path
            // during the await, its texture is returned, and Add is never called on a key that
            // already exists.
            var bytes = await File.ReadAllBytesAsync(fullHeadRes);
            
            if (cacheTextures.TryGetValue(fullHeadRes, out texture))
            {
                return texture;
            }
            else
            {
                // LoadImage replaces the 2x2 starting size with the image's own size. Apply(false,
                // true) uploads without mipmaps and frees the CPU-side copy, so scripts can no
                // longer read the pixels.
                var tmp = new Texture2D(2, 2);
                tmp.name = Path.GetFileName(fullHeadRes);
                tmp.LoadImage(bytes);
                tmp.Apply(false, true);
                texture = tmp;
                Debug.LogWarning("add icon:" + fullHeadRes);
                cacheTextures.Add(fullHeadRes, texture);
            }

            return texture;
        }
        
        /// <summary>
        /// 尝试通过 VRoid LoadImageCacheStorage 加载图片
        /// </summary>
        /// <returns></returns>
        public Texture2D TryGetTexture2DFromVRoid(string characterName)
        {
            // Gives null for names that were never registered; otherwise loads the sq150 portrait
            // URL through the VRoid image cache storage.
            if (!vroidName2WebURL.TryGetValue(characterName, out var model))
                return null;

            var url = model.portrait_image.sq150.url;
            return LoadImageCacheStorage.Instance.Load(url);
        }

        public Dictionary<string, CharacterModel> vroidName2WebURL = new Dictionary<string, CharacterModel>();

        public void RegisterVRoidName2WebURL(string characterName, CharacterModel characterModel)
        {
            // Indexer assignment, so registering a name again replaces the earlier model.
            vroidName2WebURL[characterName] = characterModel;
        }

        
        /// <summary>
        /// 尝试通过 VRoid 获取模型名称
        /// </summary>
        /// <returns></returns>
        public string TryGetVRMNameFromVRoid(string characterName)
        {
            if (!vroidName2WebURL.TryGetValue(characterName, out var model))
                return null;

            // Same lookup as TryGetTexture2DFromVRoid, but returns the character's name from the
            // stored model.
            return model.character.name;
        }
        

        public async Task<GameObject> LoadFile(string filePath, byte[] datas)
        {
            GameObject loadAvatar;
            // The extension match ignores case: "Hero.VRM" lowers to "hero.vrm" and takes this
            // branch with true, while ".olvrm" uses the same importer with false.
            if (filePath.ToLower().EndsWith(".vrm"))
            {
                loadAvatar = (await VRMFileLoader.ImportRuntime(filePath, datas, true)).gameObject;
            }
            else if (filePath.ToLower().EndsWith(".olvrm"))
            {
                loadAvatar = (await VRMFileLoader.ImportRuntime(filePath, datas, false)).gameObject;
            }
            else if (filePath.ToLower().EndsWith(".pmx") || filePath.ToLower().EndsWith(".pmd"))
            {
                loadAvatar = (await LogicPMXModelLoader.LoadAvatarModelData(filePath, datas, DebugSetting.GetAvatarSplit())).gameObject;
            }
            else if (filePath.ToLower().EndsWith(".fbx") || filePath.ToLower().EndsWith(".obj") || filePath.ToLower().EndsWith(".glb"))
            {
                loadAvatar = (await TriLibCoreModelLoader.LoadModel(filePath, datas)).gameObject;
            }
            else
            {
                // Any other extension throws, so callers must pass only the listed formats.
                throw new NotImplementedException();
            }

            // Every loaded model, whatever its format, is put on the Avatar layer through
            // SetLayerRecursively.
            Util.SetLayerRecursively(loadAvatar, LayerMask.NameToLayer("Avatar"));
            return loadAvatar;
        }
    }
}
