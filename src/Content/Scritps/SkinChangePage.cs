/*
 * Each time the page is enabled, it rebuilds one toggle row per own renderer and one per SkinPart
 * resource. Each row's state comes from a clone of the avatar's saved skin data. A toggle edits a
 * fresh clone, stores it under the avatar's resUrl, saves the system data and rebinds the skin
 * parts. A delete removes the resource and rebuilds the rows.
 */
using System.Collections.Generic;
using Content.Scritps.Ctrl.ItemCtrl;
using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
    /// <summary>
    /// Dresses the home avatar: one row per own renderer (on = shown) and one per SkinPart item
    /// (on = worn). A toggle saves the avatar's skin data and binds it again.
    /// </summary>
    public class SkinChangePage : MonoBehaviour
    {
        public GridLayoutGroup grid;
        public SkinPartItem prefab;
        private readonly List<GameObject> items = new List<GameObject>();

        /// <summary>
        /// The avatar is looked up again through the home scene on every access.
        /// </summary>
        private AvatarCtrl Avatar => (AvatarCtrl)HomeInstanceCtrl.Instance.GetSceneAvatarCtrl().GetCtrl(ItemType.Avator);

        private void OnEnable()
        {
            //预制体天生是隐藏的
            prefab.gameObject.SetActive(false);
            // Rows are rebuilt on each enable, so they always match the saved data.
            LoadItems();
        }

        private void LoadItems()
        {
            foreach (var item in items)
            {
                Destroy(item);
            }
            items.Clear();

            var data = DictDataManager.Instance.GetCloneAvatarSkinData(Avatar.GetBindResItem());
            foreach (var smr in Avatar.GetResObject().GetComponent<CrossAnimPlayerDriver>().GetSkinBySelf())
            {
                // For own renderers, on means shown, so the handler passes !on. Switching "Hat"
                // off adds "Hat" to removeSelfSmr. Renderers with the same name share one entry.
                AddItem(smr.name, smr.name, !data.removeSelfSmr.Contains(smr.name), false).onToggleAction = (item, on) => OnToggle(item.key, !on, d => d.removeSelfSmr);
            }
            foreach (var resItem in DictDataManager.Instance.GetResItems(ItemType.SkinPart))
            {
                // The key is the resource URL. Only non-inner resources show a delete button.
                var row = AddItem(resItem.resUrl, resItem.name, data.addSkinParts.Contains(resItem.resUrl), !resItem.isInner);
                row.onToggleAction = (item, on) => OnToggle(item.key, on, d => d.addSkinParts);
                row.onDeleteAction = OnDelete;
            }
        }

        private SkinPartItem AddItem(string key, string showName, bool select, bool canDelete)
        {
            var item = Instantiate(prefab, grid.transform);
            item.Init(key, showName, select);
            item.deleteBtn.SetActive(canDelete);
            item.gameObject.SetActive(true);
            items.Add(item.gameObject);
            return item;
        }

        /// <summary>
        /// Puts key in or out of the avatar's list, saves the system data and dresses the avatar again.
        /// </summary>
        private async void OnToggle(string key, bool add, System.Func<DictDataManager.AvatarSkinData, List<string>> list)
        {
            var resItem = Avatar.GetBindResItem();
            var data = DictDataManager.Instance.GetCloneAvatarSkinData(resItem);
            // Removing first keeps the key in the list at most once. Toggling off twice still
            // leaves a single "Hat", and add false just removes it.
            list(data).Remove(key);
            if (add)
            {
                list(data).Add(key);
            }
            // Replaces any earlier skin data stored for this avatar's resUrl.
            DictDataManager.Instance.GetSys().avatarSkinDatas[resItem.resUrl] = data;
            DictDataManager.Instance.SaveAppSystemData();
            await Avatar.BindCustomSkinPart();
        }

        private void OnDelete(SkinPartItem item)
        {
            DictDataManager.Instance.RemoveLocalResItem(item.key, ItemType.SkinPart);
            // Rebuilds the rows so the deleted resource drops out of the list.
            LoadItems();
        }
    }
}
