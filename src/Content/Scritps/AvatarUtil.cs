/*
 * Attaches a separately loaded skinned part to an avatar and removes it again. The part's
 * GameObject is pooled in GlobalResManager under its resUrl. BindSkinToAvatar0 rebinds the part's
 * renderers onto the target's Animator. The new renderers are then recorded on the target's
 * CrossAnimPlayerDriver under that same key, which DeleteSkinInAvatar later uses to find and
 * destroy them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using VRM;
using Object = UnityEngine.Object;

namespace Content.Scritps
{
    public class AvatarUtil
    {
        /// <summary>
        /// 将部件绑定到人体avatar 上
        /// </summary>
        public static async Task BindSkinToAvatar(ResItem resItem,
            GameObject target)
        {
            GameObject skinpart;

            // The pool is keyed by resUrl while loading uses fullResUrl. A freshly loaded part is
            // registered under resUrl, so a later bind of the same item reuses it.
            if (!GlobalResManager.Instance.TryGetPoolGameObject(resItem.resUrl, out skinpart))
            {
                skinpart = await GlobalResManager.Instance.LoadFile(resItem.fullResUrl, null);


                GlobalResManager.Instance.RegisterPoolSource(resItem.resUrl, skinpart);
                Util.SetLayerRecursively(skinpart, LayerMask.NameToLayer("Avatar"));
            }

            var newskin = await BindSkinToAvatar0(skinpart, target);
            var driver = target.GetComponent<CrossAnimPlayerDriver>();
            // The source object is stored with the renderers so that DeleteSkinInAvatar can hand
            // it back to the pool.
            driver.AddCustomSkinPart(newskin, resItem.resUrl, skinpart);
        }

        /// <summary>
        /// 将部件的蒙皮网格绑定到目标 avatar 上
        /// </summary>
        public static async Task<List<SkinnedMeshRenderer>> BindSkinToAvatar0(
            GameObject skinpart, GameObject target
        )
        {
            skinpart.SetActive(true);

            var animatarSrc = skinpart.GetComponent<Animator>();
            var animatarDst = target.GetComponent<Animator>();


            var twinDst = target.GetComponent<CrossAnimPlayerDriver>();

            // Both drivers are prepared before any renderer is rebound, and the target's
            // PostProcessCombineMesh is awaited only after every renderer is done.
            twinDst.PreProcessCombineMesh();
            skinpart.GetComponent<CrossAnimPlayerDriver>().PreProcessCombineMesh();


            var skinMeshs = skinpart.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            var newSkinMeshs = new List<SkinnedMeshRenderer>();

            foreach (var smr in skinMeshs)
            {
                // The source side uses each renderer's own root bone; the result list keeps the
                // order of skinMeshs.
                var cus =    CustomMeshUtil.BindSMRToTargetAvatar(smr,
                    new CustomMeshUtil.CustomAvatar()
                    {
                        animatar = animatarSrc,
                        rootBone = smr.rootBone
                    },
                    new CustomMeshUtil.CustomAvatar()
                    {
                        animatar = animatarDst,
                        rootBone = null
                    }
                );
                newSkinMeshs.Add(cus.skinMeshRender);
            }

            skinpart.SetActive(false);
            await twinDst.PostProcessCombineMesh();
            return newSkinMeshs;
        }

        /// <summary>
        /// 将部件从加抹除
        /// </summary>
        public static void DeleteSkinInAvatar(string key, GameObject target)
        {
            GameObject pool;

            var list = target.GetComponent<CrossAnimPlayerDriver>().RemoveCustomSkinPart(key, out pool);

            // A null list means nothing was recorded under this key, so nothing is destroyed or
            // pooled.
            if (list != null)
            {
                foreach (var smr in list)
                {
                    Object.Destroy(smr.gameObject);
                }

                if (pool != null)
                {
                    GlobalResManager.Instance.PoolDestroy(pool, key);
                }
            }
        }
    }
}
