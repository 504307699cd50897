/*
 * Loads, pools and shows one avatar model at a time under a root object named "avatar". Each play
 * path (in-memory bytes, a built-in resource, or a stored file or VRoid download) first returns
 * the current model to the pool. It then looks for a pooled copy by resUrl, and creates and
 * registers one if none exists, before handing it to BindObject. BindObject records resObject and
 * bindResItem, which ReturnObject, BindCustomSkinPart and Destroy all rely on. It then sets up the
 * rig, skin parts, emotion player and default pose, and OnAvatorChange is raised afterwards.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Content.Scritps.Ctrl.ImportCtrl;
using Pixiv.VroidSdk.Api.DataModel;
using RuntimeInspectorNamespace;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityVMDReader;
using VRM;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    public class AvatarCtrl: BaseCtrl
    {
        /// <summary>
        /// Avatars have no playback timeline, so the play-state overrides do nothing and the frame
        /// queries below return -1.
        /// </summary>
        public override void ExitPlay()
        {
        }

        public override void ContinuePlay()
        {
        }

        public override void PausePlay()
        {
        }

        public override void ResetState()
        {
        }

        /// <summary>
        /// Used when the model's bytes are already in memory, as after a VRoid download in PlayOut.
        /// The pool key is resUrl, so a later call with the same resUrl reuses the pooled object
        /// and never reads datas. onCall runs only after binding; being async void, callers cannot
        /// await this method.
        /// </summary>
        protected override async void PlayResData(byte[] datas, ResItem resItem, System.Action onCall)
        {
            // Returning the old model first keeps at most one avatar bound, and it also clears
            // bindResItem.
            ReturnObject();
            GameObject newObj = null;

            GlobalResManager.Instance.TryGetPoolGameObject(resItem.resUrl, out newObj);
            if (newObj == null)
            {
                UIPageCtrl.Instance.ShowLoading("loading model...");
                newObj = await LoadFile(resItem.fullResUrl, datas, resItem);
                GlobalResManager.Instance.RegisterPoolSource(resItem.resUrl, newObj);
                UIPageCtrl.Instance.HideLoading();
            }

            await BindObject(resItem, newObj);
            GlobalInteraction.OnAvatorChange(resItem, itemType);

            onCall?.Invoke();
        }

        /// <summary>
        /// Loads a prefab from Unity Resources by resUrl for built-in avatars. A fresh instance
        /// gets VRMLogicInstance, initialized before CrossAnimPlayerDriver is added, and is moved
        /// to the Avatar layer with all children before it is registered in the pool.
        /// </summary>
        protected override async void PlayInner(ResItem resItem)
        {
            ReturnObject();
            GameObject newObj = null;

            GlobalResManager.Instance.TryGetPoolGameObject(resItem.resUrl, out newObj);
            if (newObj == null)
            {
                var source = Resources.Load<GameObject>(resItem.resUrl);
                newObj = Object.Instantiate(source);
                newObj.SetActive(true);

                var vrmLogicInstance = newObj.gameObject.AddComponent<VRMLogicInstance>();
                vrmLogicInstance.Init();
                vrmLogicInstance.gameObject.AddComponent<CrossAnimPlayerDriver>();

                Util.SetLayerRecursively(newObj, LayerMask.NameToLayer("Avatar"));
                GlobalResManager.Instance.RegisterPoolSource(resItem.resUrl, newObj);
            }

            await BindObject(resItem, newObj);
            GlobalInteraction.OnAvatorChange(resItem, itemType);
        }

        /// <summary>
        /// Chooses one of three load paths from the save type and whether the file exists. Only the
        /// download path leaves newObj null here; its callback later calls PlayResData, which
        /// loads, pools and binds the bytes itself.
        /// </summary>
        protected override async void PlayOut(ResItem resItem)
        {
            ReturnObject();

            GameObject newObj = null;

            GlobalResManager.Instance.TryGetPoolGameObject(resItem.resUrl, out newObj);
            if (newObj == null)
            {
                UIPageCtrl.Instance.ShowLoading("loading model...");
                if (resItem.resItemSaveType == ResItemSaveType.SANDBOX_DIR)
                {
                    // A sandbox directory can hold several files, so the first path whose
                    // extension the import controller supports is loaded.
                    var importCtrlBase = DictDataManager.Instance.GetImportCtrl(itemType);
                    var filePaths =
                        DictDataManager.Instance.GetResByExtends(resItem.fullResUrl, importCtrlBase.GetSupportFileExtends());
                    var res = filePaths[0];
                    newObj = await LoadFile(res, null, resItem);
                }
                else if (
                    resItem.resItemSaveType == ResItemSaveType.VRoid_FILE && !DebugSetting.SaveVRMData ||
                    !File.Exists(resItem.fullResUrl))
                {
                    // Reached when the item is a VRoid file with saving off, or whenever the file
                    // is missing, because && binds tighter than ||. A VRoid item with SaveVRMData
                    // on and an existing file goes to the local branch.
                    UIPageCtrl.Instance.ShowProgress(0);
                    // The progress callback scales by 0.01, so a reported 50 is shown as 0.5.
                    VRoidHubRoutes
                        .GetCharacterModel(resItem.name,
                            delegate(CharacterModelDetail detail, byte[] bytes)
                            {
                                // The download callback closes the loading overlay; a null detail
                                // shows only a retry tip.
                                UIPageCtrl.Instance.HideLoading();

                                if (detail is not null)
                                {
                                    GlobalResManager.Instance.RegisterVRoidName2WebURL(resItem.name,
                                        detail.character_model);
                                    if (bytes is not null)
                                    {
                                        // With SaveVRMData on, the downloaded bytes are written to
                                        // fullResUrl once, so later plays find the file and load
                                        // it locally.
                                        if (DebugSetting.SaveVRMData && !File.Exists(resItem.fullResUrl))
                                        {
                                            File.WriteAllBytes(resItem.fullResUrl, bytes);
                                        }

                                        // onCall is null here; PlayResData does the pooling,
                                        // binding and change event for this path.
                                        PlayResData(bytes, resItem, null);
                                    }
                                    else
                                    {
                                        UIPageCtrl.Instance.ShowTips("data invalid,please remove the model and reload from vroid");
                                    }

                                    // The character's name is copied into modelName, and the item
                                    // is refreshed so views can show it.
                                    if (detail.character_model is not null)
                                    {
                                        var characterModelName = detail.character_model.character.name;
                                        resItem.modelName = characterModelName;
                                        GlobalInteraction.OnFreshResItem(resItem, itemType);
                                    }
                                }
                                else
                                {
                                    UIPageCtrl.Instance.ShowTips("load failed please retry later");
                                }
                            },
                            delegate(string tip)
                            {
                                // A status tip replaces the overlay text by hiding and reshowing
                                // the overlay.
                                UIPageCtrl.Instance.HideLoading();
                                UIPageCtrl.Instance.ShowLoading(tip);
                            },
                            progress => { UIPageCtrl.Instance.ShowProgress(progress * 0.01f); });
                }
                else
                {
                    newObj = await LoadFile(resItem.fullResUrl, null, resItem);
                }


                // Only objects loaded in this method are registered here; downloaded ones are
                // registered inside PlayResData.
                if (newObj)
                {
                    UIPageCtrl.Instance.HideLoading();
                    GlobalResManager.Instance.RegisterPoolSource(resItem.resUrl, newObj);
                }
            }

            if (newObj)
            {
                await BindObject(resItem, newObj);
                GlobalInteraction.OnAvatorChange(resItem, itemType);
            }
            else if (bindResItem != null)
            {
                // When no object was produced here, which includes the download path, an item
                // still recorded as bound is played again through PlayRes.
                PlayRes(bindResItem);
            }
        }


        public override void ForwardBack(int addFrame)
        {
        }

        public override void JumpToPercent(float percent)
        {
        }

        public override int GetCurrentPlayTimeFrame()
        {
            return -1;
        }

        public override int GetResTimeFrame()
        {
            return -1;
        }

        public override ItemType itemType => ItemType.Avator;

        /// <summary>
        /// Loads the model, then asks for the head icon by fullHeadResUrl and builds one with
        /// LoadHeadFile only if none is found. The texture callback may run after the return, so
        /// the model is returned without waiting for the icon.
        /// </summary>
        private async Task<GameObject> LoadFile(string filePath, byte[] datas, ResItem resItem)
        {
            GameObject newObj = await GlobalResManager.Instance.LoadFile(filePath, datas);
            //加载图标
            GlobalResManager.Instance.TryGetTexture2D(resItem.fullHeadResUrl, resItem.isInner,
                delegate(Texture2D texture2D)
                {
                    if (texture2D == null)
                    {
                        LoadHeadFile(newObj, filePath, resItem);
                    }
                }
            );
            return newObj;
        }

        /// <summary>
        /// Builds the head icon by model type. For .vrm (checked on filePath) it uses the VRM
        /// thumbnail, for .olvrm (checked on resUrl) it prefers a texture cached from VRoid, and
        /// for .pmx or .pmd it captures a face image from the Animator. The texture is registered
        /// before its null check and written as PNG to fullHeadResUrl, and a license page is shown.
        /// OnFreshResItem is raised in every case, even for extensions matching no branch.
        /// </summary>
        private async void LoadHeadFile(GameObject newObj, string filePath, ResItem resItem)
        {
            if (filePath.EndsWith(".vrm"))
            {
                var newMeta = newObj.GetComponent<VRMMeta>();

                var tex = newMeta.Meta.Thumbnail;
                GlobalResManager.Instance.RegisterTexture2D(tex, resItem.fullHeadResUrl);

                if (tex)
                {
                    var bytes = tex.EncodeToPNG();
                    await File.WriteAllBytesAsync(resItem.fullHeadResUrl, bytes);
                }
                else
                {
                    Debug.LogError($"{newObj.name} not icon");
                }

                UIPageCtrl.Instance.ShowVRMLicensePage(newMeta);
            }
            else if (resItem.resUrl.EndsWith(".olvrm"))
            {
                var headData = GlobalResManager.Instance.TryGetTexture2DFromVRoid(resItem.name);
                var newMeta = newObj.GetComponent<VRMMeta>();
                // The VRoid texture wins, and the VRM thumbnail is the fallback.
                var tex = headData != null ? headData : newMeta.Meta.Thumbnail;
                GlobalResManager.Instance.RegisterTexture2D(tex, resItem.fullHeadResUrl);

                if (tex)
                {
                    var bytes = tex.EncodeToPNG();
                    await File.WriteAllBytesAsync(resItem.fullHeadResUrl, bytes);
                }
                else
                {
                    Debug.LogError($"{newObj.name} not icon");
                }

                UIPageCtrl.Instance.ShowVRMLicensePage(newMeta);
            }
            else if (resItem.resUrl.EndsWith(".pmx") || resItem.resUrl.EndsWith(".pmd"))
            {
                var anim = newObj.GetComponent<Animator>();

                var tex = UtilCaptureFaceTexture.CreateThumbnail(anim);
                GlobalResManager.Instance.RegisterTexture2D(tex, resItem.fullHeadResUrl);

                if (tex)
                {
                    var bytes = tex.EncodeToPNG();
                    try
                    {
                        await File.WriteAllBytesAsync(resItem.fullHeadResUrl, bytes);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                }
                else
                {
                    Debug.LogError($"{newObj.name} not icon");
                }

                UIPageCtrl.Instance.ShowPMXLicensePage(resItem.fullResUrl, false);
            }

            GlobalInteraction.OnFreshResItem(resItem, itemType);
        }

        public override void OnSelectItem(ResItem itemPreviewResItem)
        {
            PlayRes(itemPreviewResItem);
        }

        /// <summary>
        /// Order matters: the model goes back to the pool before its parent root is destroyed.
        /// Nulling ctrlRoot then makes a load still in flight stop in BindObject.
        /// </summary>
        public override void Destroy()
        {
            ReturnObject();
            Object.Destroy(ctrlRoot);
            ctrlRoot = null;
        }

        /// <summary>
        /// bindResItem.resUrl is read before either field is cleared because it is the pool key.
        /// The bone renderer is stripped before pooling. Does nothing when no object is bound.
        /// </summary>
        private void ReturnObject()
        {
            if (resObject != null)
            {
                Object.Destroy(resObject.GetComponent<VRBoneRenderer>());
                GlobalResManager.Instance.PoolDestroy(resObject, bindResItem.resUrl);
                resObject = null;
                bindResItem = null;
            }
        }

        /// <summary>
        /// resObject and bindResItem must be set before BindCustomSkinPart runs, because it reads
        /// both.
        /// </summary>
        async Task BindObject(ResItem resItem, GameObject go)
        {
            ReturnObject();
            bindResItem = resItem;
            resObject = go;

            // ctrlRoot is null after Destroy, so a load that finishes later puts its object back
            // in the pool instead of showing it.
            if (ctrlRoot == null)
            {
                Debug.LogError("异步加载删除的问题，暂时这么处理");
                ReturnObject();
                return;
            }

            var animator = resObject.GetComponent<Animator>();
            if (animator)
            {
                // A model whose Animator has no avatar is marked with resSubType 1, and the save
                // happens only when the value actually changes.
                if (!animator.avatar && resItem.resSubType != 1)
                {
                    resItem.resSubType = 1;
                    DictDataManager.Instance.SaveLocal(itemType);
                }

                // Without a controller, the rig prefab is added so the model can still be posed.
                if (!animator.runtimeAnimatorController)
                {
                    AddRigAnim(animator);
                }
            }
            else
            {
                Debug.LogError("not has animator");
            }

            // The rig's colliders start disabled; ?. skips models that have no RigPart.
            resObject.GetComponentInChildren<RigPart>()?.EnableCollider(false);
            //赋值皮肤
            await BindCustomSkinPart();


            //赋予解析动作的组件
            Util.AddMissingComponent<UnityVMDEmotionPlayer>(resObject);


            // Parenting, reset and activation come before the default pose. The pose uses the
            // CrossAnimPlayerDriver the object must already carry, which PlayInner adds for
            // built-in models.
            resObject.transform.SetParent(ctrlRoot.transform);
            Util.ResetTrans(resObject.transform);
            resObject.SetActive(true);

            //动作播放器组件
            var defaultPose = DictDataManager.Instance.DefaultPose;
            var animPlayer = resObject.GetComponent<CrossAnimPlayerDriver>();
            animPlayer.PlayUnityAnim(defaultPose);
        }


        /// <summary>
        /// Applies the avatar's saved skin setup to resObject. It shows the model's own parts,
        /// hides those in removeSelfSmr, deletes custom parts no longer listed, and binds listed
        /// ones not yet present. Keys with no SkinPart or Avator item are dropped from
        /// addSkinParts; the loop walks an array copy so that removal is allowed. The loading
        /// overlay is hidden on both exits.
        /// </summary>
        public async Task BindCustomSkinPart()
        {
            UIPageCtrl.Instance.ShowLoading("BindCustomSkinPart");
            var avatarSkinPart = DictDataManager.Instance.GetCloneAvatarSkinData(bindResItem);
            if (avatarSkinPart == null)
            {
                UIPageCtrl.Instance.HideLoading();
                return;
            }

            //显示需要显示的先
            var animPlayer = resObject.GetComponent<CrossAnimPlayerDriver>();
            // Re-enabling all own parts first undoes hiding left by an earlier setup before the
            // new removal list is applied.
            animPlayer.EnableSelfSkinParts(true);

            //隐藏普通皮肤
            foreach (var itemResUrl in avatarSkinPart.removeSelfSmr)
            {
                animPlayer.DisableSelfSkinPart(itemResUrl);
            }

            //删除之前移除的部分
            foreach (string resUrl in animPlayer.CustomSmrs.Select(obj => obj.resUrl))
            {
                if (avatarSkinPart.addSkinParts.IndexOf(resUrl) < 0)
                {
                    AvatarUtil.DeleteSkinInAvatar(resUrl, resObject);
                }
            }


            //移除当前已经存在的，里面一定是skinPart
            var addArr = avatarSkinPart.addSkinParts.ToArray();
            foreach (var key in addArr)
            {
                if (!animPlayer.HasCustomSkinPart(key))
                {
                    var item = DictDataManager.Instance.GetResItemByResUrl(new ItemType[]
                    {
                        ItemType.SkinPart, ItemType.Avator
                    }, key);
                    if (item == null)
                    {
                        avatarSkinPart.addSkinParts.Remove(key);
                    }
                    else
                    {
                        await AvatarUtil.BindSkinToAvatar(item, resObject);
                    }
                }
            }

            UIPageCtrl.Instance.HideLoading();
        }

        /// <summary>
        /// Instantiates the rig prefab under the animator, links its RigPart, and adds a RigBuilder
        /// with the rig as an active layer. Build must come after the layer is added.
        /// </summary>
        private void AddRigAnim(Animator animator)
        {
            var rigSource = Resources.Load<GameObject>("rigs/rigs_prefab");
            var go = Object.Instantiate(rigSource, animator.transform);
            Util.ResetTrans(go.transform);
            var rig = go.GetComponent<Rig>();
            go.GetComponent<RigPart>().InitAnimator(animator);
            var rigBuilder = animator.gameObject.AddComponent<RigBuilder>();
            rigBuilder.layers.Add(new RigLayer(rig, true));
            rigBuilder.Build();
        }

        /// <summary>
        /// The root exists from construction on; Destroy nulls it, and BindObject checks for that.
        /// </summary>
        public AvatarCtrl(BaseCtrl dependency) : base(dependency)
        {
            ctrlRoot = new GameObject("avatar");
        }
    }
}
