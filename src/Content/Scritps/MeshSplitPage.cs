/*
 * Lets the user pick parts of the current avatar and export them as a new skin-part file. Each
 * enable builds one toggle item per entry of GetSubGetMaterials and hides the avatar. Turning an
 * item on adds a preview object to meshRenders, and turning it off destroys that preview. Export
 * reads meshRenders to choose the skinned mesh renderers passed to the VRM or PMX exporter, then
 * saves the result as a SkinPart resource. Disabling destroys the previews and items and shows the
 * avatar again.
 */
using Content.Scritps.Ctrl.ItemCtrl;
using Content.Scritps.Model;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;

namespace Content.Scritps
{
    public class MeshSplitPage : MonoBehaviour
    {
        public RectTransform leftrightroot;
        public RectTransform updownroot;
        public GameObject dynamicRoot;
        public GridLayoutGroup grid;
        public MeshSplitItem prefab;
        public GameObject exportPMXBtn;
        /// <summary>
        /// Every item built by SplitMesh; OnDisable destroys them and clears the list.
        /// </summary>
        public List<MeshSplitItem> items = new List<MeshSplitItem>();

        /// <summary>
        /// Holds one preview object per item that is toggled on; its keys are the export selection.
        /// </summary>
        public Dictionary<MeshSplitItem, GameObject> meshRenders = new Dictionary<MeshSplitItem, GameObject>();
        void Start()
        {
            MILAREL.UI.UGUIEventListener.Get(exportPMXBtn.gameObject).onClick += OnExport;
        }

        private void OnExport(GameObject obj)
        {
            OnExportAsync(obj);
        }

        private async void OnExportAsync(GameObject o)
        {

            SceneAvatarCtrl sceneAvatarCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl();
            BaseCtrl baseCtrl = sceneAvatarCtrl.GetCtrl(ItemType.Avator);
            CrossAnimPlayerDriver crossAnimDriver = baseCtrl.GetResObject().GetComponent<CrossAnimPlayerDriver>();
            //模型归零
            Util.ResetTrans(baseCtrl.GetResObject().transform);
            // The transform reset and EnforceTPose run before the renderers are gathered and
            // exported, so the export reads the avatar in that state.
            Util.EnforceTPose(baseCtrl.GetResObject().GetComponent<Animator>(), false);
            List < SkinnedMeshRenderer > skins  =  GetToggleSourceSkinMeshRenders(crossAnimDriver, out var key);
            // The name joins the index key and the mesh-name part. For example, items 2 and 5 on
            // skins "Body_Hair" and "Body_Face" give "2_5_Hair-Face-", which is written after the
            // driver's name and "_".
            string newOutputName = key + CombineName(skins);
            var sourceResItem = baseCtrl.GetBindResItem();
            var sourceFilePath = sourceResItem.fullResUrl;
            var targetDir = ResItemDataManager.Instance.GetSaveTargetDir(sourceFilePath, ItemType.SkinPart);

            string targetpmx = "";
            if (crossAnimDriver.IsVRM())
            {
                targetpmx = await VRMFileLoader.ExportSMRS(skins, targetDir,  crossAnimDriver.name + "_" + newOutputName);
            }
            else
            {
                targetpmx = await LogicPMXModelLoader.ExportSMRS(skins, targetDir, crossAnimDriver.name + "_" + newOutputName);
            }

          

            ResItem res;
            // Desktop-file sources register the result through SaveResDesktopItem and others
            // through SaveResItem, so the new part has the same storage type as its source.
            if(baseCtrl.GetBindResItem().resItemSaveType ==  ResItemSaveType.DESKTOP_FILE)
            {
                res = ResItemDataManager.Instance.SaveResDesktopItem(targetpmx, ItemType.SkinPart);
            }
            else
            {
                res = ResItemDataManager.Instance.SaveResItem(targetpmx, ItemType.SkinPart);
            }

            UIPageCtrl.Instance.ShowTips("保存至目录：" + res.resUrl);
        }



        private string CombineName(List<SkinnedMeshRenderer> skins)
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (var skin in skins)
            {
                string[] sp = skin.name.Split("_", System.StringSplitOptions.RemoveEmptyEntries);
                // count is tested before it grows, so skins 1 to 6 pass with count 0 to 5 and the
                // seventh breaks the loop. At most six names are joined.
                if (count++ > 5) 
                    break;

                // Keeps the text after the last underscore, skipping empty pieces: "Body_Hair_"
                // becomes "Hair", and a name without underscores is kept whole.
                sb.Append(sp[sp.Length - 1]);
                sb.Append("-");
            }
            return sb.ToString();
        }

        private List<SkinnedMeshRenderer> GetToggleSourceSkinMeshRenders(CrossAnimPlayerDriver crossAnimPlayerDriver, out string key)
        {
            StringBuilder sb = new StringBuilder();
            var skins = new List<SkinnedMeshRenderer>();
            foreach (var meshRenderer in meshRenders)
            {
                // An item's index is its position in GetSubGetMaterials, used here as a position
                // in GetSkinBySelf, so the two lists are read as aligned.
                var skin = crossAnimPlayerDriver.GetSkinBySelf()[meshRenderer.Key.index];
                skins.Add(skin);
                sb.Append(meshRenderer.Key.index.ToString()+"_");

            }

            // Indices follow the dictionary's enumeration order, each with a trailing underscore.
            key = sb.ToString();
            return skins;
        }

        private async Task SplitMesh()
        {
            SceneAvatarCtrl sceneAvatarCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl();
            BaseCtrl baseCtrl = sceneAvatarCtrl.GetCtrl(ItemType.Avator);
            CrossAnimPlayerDriver crossAnimPlayerDrivers = baseCtrl.GetResObject().GetComponent<CrossAnimPlayerDriver>();
            Material[] subMats = crossAnimPlayerDrivers.GetSubGetMaterials();

            var skins = crossAnimPlayerDrivers.GetSkinBySelf();

            for (int i = 0; i < subMats.Length; i++)
            {
                MeshSplitItem item = GameObject.Instantiate(prefab);
                item.Init(i, subMats[i].name);
                item.transform.SetParent(grid.transform);
                Util.ResetTrans(item.transform);
                item.onToggleAction = OnToggle;
                item.gameObject.SetActive(true);
                items.Add(item);
            }
            // The avatar leaves play and is hidden so only the previews are visible; OnDisable
            // shows it again and resets its state.
            sceneAvatarCtrl.ExitPlay();
            baseCtrl.GetResObject().SetActive(false);
        }

        private void OnToggle(MeshSplitItem arg1, bool arg2)
        {
            if (arg2)
            {
                LoadMeshSplitItem(arg1);
            }
            else
            {
                DestroyMeshSplitItem(arg1);
            }
        }
        /// <summary>
        /// 生成用于预览的SkinMeshRendler
        /// </summary>
        /// <param name="obj"></param>
        private void LoadMeshSplitItem(MeshSplitItem obj)
        {
            var baseCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);
            CrossAnimPlayerDriver crossAnimPlayerDrivers = baseCtrl.GetResObject().GetComponent<CrossAnimPlayerDriver>();

            var skin = crossAnimPlayerDrivers.GetSkinBySelf()[obj.index];
            // The preview uses the skin's shared mesh and material and sits under the mesh pool
            // root on the MeshSplit layer. After the transform reset it copies only the skin's
            // local rotation.
            var renderGo = Util.CreateMeshRendersByMesh(skin.sharedMaterial, skin.sharedMesh);
            renderGo.transform.SetParent(VRMInstanceCtrl.Instance.MeshPoolRoot.transform);
            Util.SetLayerRecursively(renderGo, LayerMask.NameToLayer("MeshSplit"));
            Util.ResetTrans(renderGo.transform);
            renderGo.transform.localRotation = skin.transform.localRotation;

            renderGo.SetActive(true);
            // Dictionary.Add throws if the item is already a key, so an item must be toggled off
            // before it can be toggled on again.
            meshRenders.Add(obj, renderGo);
        }
        
        private void DestroyMeshSplitItem(MeshSplitItem obj)
        {
            if (meshRenders.TryGetValue(obj, out var go))
            {
                meshRenders.Remove(obj);
                GameObject.Destroy(go);
            }
        }

        private void OnEnable()
        {
            //预制体天生是隐藏的
            prefab.gameObject.SetActive(false);
            // SplitMesh contains no await, so it builds all items before OnEnable returns.
            SplitMesh();
        }


        private void OnDisable()
        {
            foreach(var render in meshRenders)
            {
                GameObject.Destroy(render.Value);
            }
            meshRenders.Clear();

            foreach(var item in items)
            {
                GameObject.Destroy(item.gameObject);
            }

            items.Clear();
            SceneAvatarCtrl sceneAvatarCtrl = HomeInstanceCtrl.Instance.GetSceneAvatarCtrl();
            sceneAvatarCtrl.GetCtrl(ItemType.Avator).GetResObject().SetActive(true);
            sceneAvatarCtrl.ResetState();
        }

        /// <summary>
        /// Tracks whether the layout sits under the portrait root. Because it starts false, a
        /// portrait screen reparents on the first frame, while a landscape screen leaves
        /// dynamicRoot where the scene placed it.
        /// </summary>
        bool up;
        private void Update()
        {
         
            // A screen whose width equals its height counts as portrait. The layout is rebuilt
            // only when that state flips.
            if ((Screen.width <= Screen.height) != up)
            {
                RefreshSize();   
            }
        }

        private void RefreshSize()
        {
            up = Screen.width <= Screen.height;
            if (up)
            {
                dynamicRoot.transform.SetParent(updownroot.transform);
            }
            else
            {
                dynamicRoot.transform.SetParent(leftrightroot.transform);
            }
            Util.ResetTrans(dynamicRoot.transform);
            // With position and size delta at zero, the root sits at its parent's anchor and takes
            // its size from its anchors.
            dynamicRoot.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            dynamicRoot.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }
    }

}
