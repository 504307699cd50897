/*
 * Loads one scene model at a time under a "scene" root object and reuses loaded models through
 * GlobalResManager's pool, keyed by resUrl. Every play first returns the current object to the
 * pool, then takes a pooled object or loads one. Inner items come from a Resources prefab;
 * external items come from a PMX file or a sandbox directory; imports come from PMX bytes. A fresh
 * load is registered as a pool source and bound under ctrlRoot. After a fresh external or imported
 * load, a missing thumbnail is generated from the environment camera and written as a PNG.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    public class SceneCtrl : BaseCtrl
    {
        /// <summary>
        /// The bound object is a child of ctrlRoot after BindObject, so it goes back to the pool
        /// first; destroying a GameObject also destroys its children.
        /// </summary>
        public override void Destroy()
        {
            ReturnObject();
            Object.Destroy(ctrlRoot);
        }

        public override void ExitPlay()
        {
            throw new NotSupportedException();
        }

        public override void ContinuePlay()
        {
            throw new NotSupportedException();
        }

        public override void PausePlay()
        {
            throw new NotSupportedException();
        }

        public override void ResetState()
        {
            //do not thing
        }

        /// <summary>
        /// Because this is async void, the call returns to its caller at the first await, and
        /// onCall runs only after the model is bound.
        /// </summary>
        protected override async void PlayResData(byte[] datas, ResItem resItem, Action onCall)
        {
            ReturnObject();

            GameObject newObj = null;
            GlobalResManager.Instance.TryGetPoolGameObject(resItem.resUrl, out newObj);
            if (newObj == null)
            {
                UIPageCtrl.Instance.ShowLoading("加载场景");
                Transform res;
                try
                {
                    // The loading overlay is hidden in finally, so it closes even when the PMX
                    // load throws.
                    res = await LogicPMXModelLoader.LoadPMXModelData(resItem.fullResUrl, datas, false);
                }
                finally
                {
                    UIPageCtrl.Instance.HideLoading();
                }

                newObj = res.gameObject;
                GlobalResManager.Instance.RegisterPoolSource(resItem.resUrl, newObj);

                // When no thumbnail texture is found at fullHeadResUrl, one is generated.
                // LoadHeadFile is started without being awaited.
                GlobalResManager.Instance.TryGetTexture2D(resItem.fullHeadResUrl, resItem.isInner, (texture2D) =>
                {
                    //没有tex 根据item生成tex
                    if (texture2D == null)
                    {
                        //根据item生成tex
                        LoadHeadFile(resItem); //所有头像生成后  触发UI刷新
                    }
                });
            }

            BindObject(resItem, newObj);

            onCall.Invoke();
        }

        private async Task LoadHeadFile(ResItem resItem)
        {
            // The thumbnail is captured from the environment camera, so it shows what that camera
            // sees when the load finishes. The texture is registered before the null check, and
            // OnFreshResItem fires whether or not a PNG was written.
            Texture2D tex = UtilCaptureFaceTexture.CreateSceneThumbnail(EnvInstanceCtrl.Instance.GetCamera().GetResObject().transform);
            GlobalResManager.Instance.RegisterTexture2D(tex, resItem.fullHeadResUrl);
            if (tex)
            {
                var bytes = tex.EncodeToPNG();

                try
                {
                    // A failed write is only logged; the texture registered above stays in use.
                    await File.WriteAllBytesAsync(resItem.fullHeadResUrl, bytes);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            else
            {
                Debug.LogError(resObject.name + " not icon");
            }

            GlobalInteraction.OnFreshResItem(resItem, itemType);
        }

        private void BindObject(ResItem resItem, GameObject newObj)
        {
            // Returns whatever is bound at this moment. During the awaits in PlayResData and
            // PlayOut, another play may have bound an object after the caller's own ReturnObject.
            ReturnObject();
            bindResItem = resItem;
            resObject = newObj;

            resObject.transform.SetParent(ctrlRoot.transform);
            Util.ResetTrans(resObject.transform);
            resObject.SetActive(true);
        }

        protected override void PlayInner(ResItem resItem)
        {
            ReturnObject();
            GameObject newObj = null;
            GlobalResManager.Instance.TryGetPoolGameObject(resItem.resUrl, out newObj);
            if (newObj == null)
            {
                // Inner scenes are instantiated from a Resources prefab, and no thumbnail check is
                // made for them.
                newObj = Object.Instantiate(Resources.Load<GameObject>(resItem.resUrl));
                newObj.SetActive(true);
                GlobalResManager.Instance.RegisterPoolSource(resItem.resUrl, newObj);
            }

            BindObject(resItem, newObj);
        }

        protected override async void PlayOut(ResItem resItem)
        {
            ReturnObject();
            GameObject newObj = null;
            GlobalResManager.Instance.TryGetPoolGameObject(resItem.resUrl, out newObj);
            if (newObj == null)
            {
                UIPageCtrl.Instance.ShowLoading("加载场景");
                try
                {
                    // Sandbox-directory items are loaded by GlobalResManager after the import page
                    // is hidden. Other external items load as a PMX file from fullResUrl.
                    if (resItem.resItemSaveType == ResItemSaveType.SANDBOX_DIR)
                    {
                        UIPageCtrl.Instance.HideImportPage();
                        newObj = await GlobalResManager.Instance.LoadSceneResItemDir(resItem);
                    }
                    else
                    {
                        Transform res = await LogicPMXModelLoader.LoadPMXModel(resItem.fullResUrl, false);
                        newObj = res.gameObject;
                    }
                }
                finally
                {
                    UIPageCtrl.Instance.HideLoading();
                }

                GlobalResManager.Instance.RegisterPoolSource(resItem.resUrl, newObj);
                GlobalResManager.Instance.TryGetTexture2D(resItem.fullHeadResUrl, resItem.isInner, (texture2D) =>
                {
                    //没有tex 根据item生成tex
                    if (texture2D == null)
                    {
                        //根据item生成tex
                        LoadHeadFile(resItem); //所有头像生成后  触发UI刷新
                    }
                });
            }

            BindObject(resItem, newObj);
        }

        public override void ForwardBack(int addFrame)
        {
            throw new NotSupportedException();
        }

        public override void JumpToPercent(float percent)
        {
            throw new NotSupportedException();
        }

        public override int GetCurrentPlayTimeFrame()
        {
            throw new NotSupportedException();
        }

        public override int GetResTimeFrame()
        {
            throw new NotSupportedException();
        }

        private void ReturnObject()
        {
            if (resObject != null)
            {
                // ReturnObject assumes bindResItem is set whenever resObject is, since the pool is
                // keyed by the bound item's resUrl.
                GlobalResManager.Instance.PoolDestroy(resObject, bindResItem.resUrl);
                resObject = null;
            }
        }

        /// <summary>
        /// Requires a bound scene, since resObject is used without a null check; RemoveCollider has
        /// the same requirement.
        /// </summary>
        public override void BindCollider()
        {
            Util.BindMeshCollider(resObject.transform);
        }

        public override void RemoveCollider()
        {
            Util.RemoveMeshCollider(resObject.transform);
        }

        public override void OnSelectItem(ResItem itemPreviewResItem)
        {
            // Plays the selection, then stores it as the current app's scene item and saves the
            // project data. Because PlayOut is async, the save can happen before the model has
            // finished loading.
            PlayRes(itemPreviewResItem);
            DictDataManager.Instance.GetCurApp().sceneResItem = itemPreviewResItem;
            DictDataManager.Instance.SaveAppProjectData();
        }


        public override ItemType itemType => ItemType.Scene;

        public SceneCtrl(BaseCtrl dependency = null) : base(dependency)
        {
            // The root exists from construction onward, so BindObject can parent to it at any
            // time.
            ctrlRoot = new GameObject("scene");
        }
    }
}
