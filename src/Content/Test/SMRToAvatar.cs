/*
 * Runs avatar test actions from inspector toggles, each cleared and run once in Update. combine
 * binds the skin of the source's Animator hierarchy onto the target avatar. The two PMX flags
 * export either the single source renderer or every renderer under target to Assets/Art, then load
 * the exported data as an avatar. exportSMR2VRM exports a clone holding only the source renderer
 * to VRM, imports those bytes at runtime, then writes them as a .vrm file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using COM3D2.ModelExportMMD;
using Content.Scritps;
using Content.Scritps.Model;
using LibMMD;
using UnityEngine;
using VRM;
using VRMShaders;

namespace Content.Test
{
    public class SMRToAvatar : MonoBehaviour
    {
        public Animator target;
        public SkinnedMeshRenderer source;
        
        public bool combine;
        
        public bool exportSMR2PMX;
        
        public bool exportAvatar2PMX;

        public bool exportSMR2VRM;

        /// <summary>
        /// Update is async void, so once the combine await yields, the rest of this frame's Update
        /// body resumes only when that await completes.
        /// </summary>
        private async void Update()
        {
            if (combine) {
                combine = false;
                await AvatarUtil.BindSkinToAvatar0(source.GetComponentInParent<Animator>().gameObject, target.gameObject);
            }

            if (exportSMR2PMX) {
                exportSMR2PMX = false;
                var exporter = new PmxExporter(
                    "Assets/Art/" + source.name,
                    source.name,
                    "ExportFromVRDancer"
                );
                // Only the single source renderer is exported; the avatar branch below gathers
                // every renderer under target instead.
                var SMRList = new List<SkinnedMeshRenderer>(){source};
                var data = exporter.Export(SMRList);
                LogicPMXModelLoader.LoadAvatarModelData(data);
            }
            if (exportAvatar2PMX) {
                exportAvatar2PMX = false;
                var exporter = new PmxExporter(
                    "Assets/Art/" + target.name,
                    target.name,
                    "ExportFromVRDancer"
                );
                var SMRList = new List<SkinnedMeshRenderer>();
                // GetComponentsInChildren without includeInactive skips renderers on inactive
                // objects.
                SMRList.AddRange(target.GetComponentsInChildren<SkinnedMeshRenderer>());
                var data = exporter.Export(SMRList);
                LogicPMXModelLoader.LoadAvatarModelData(data);
            }

            if (exportSMR2VRM) {
                exportSMR2VRM = false;
                ExportSMR2VRM();
            }
        }

        private async void ExportSMR2VRM()
        {
            // The clone carries only the source renderer, so the exporter sees that mesh alone.
            var clone = Util.CloneGameObjectOnlyWithSRM(new List<SkinnedMeshRenderer>() { source });
            try {
                // A null result skips both the import and the file write.
                var data = VRMExporter.Export(new (), clone.gameObject,new RuntimeTextureSerializer());
                if (data != null) {
                    var exportedBytes = data.ToGlbBytes();
                    // The import is awaited before the write, so an import exception leaves no
                    // .vrm file behind.
                    await VRMFileLoader.ImportRuntime(source.name, exportedBytes);
                    await File.WriteAllBytesAsync(
                            "Assets/Art/VRM//export_" + source.name + ".vrm",
                            exportedBytes
                    );
                }
            } finally {
                // The finally block removes the clone even when the export or import throws.
                Destroy(clone);
            }
        }


        /// <summary>
        /// Adds an AvatarMaker to this object only for the duration of the build and removes it on
        /// success or failure. It returns true in both cases; a failure is only logged.
        /// </summary>
        private async Task<bool> MakeAvatar(Transform[] _bones, SkinnedMeshRenderer[] skinnedMeshRenderers) {
            try {
                AvatarMaker avaterMaker = gameObject.AddComponent<AvatarMaker>();
                avaterMaker.Prepare(_bones, skinnedMeshRenderers);
                await avaterMaker.MakeAvatar();
                Destroy(avaterMaker);
            }
            catch (Exception e) {
                Debug.LogError("アバターの作成に失敗しました:" + e );
                // The component is looked up again because the local from the try block is out of
                // scope here.
                var avaterMaker = gameObject.GetComponent<AvatarMaker>();
                if (avaterMaker != null) {
                    Destroy(avaterMaker);
                }
            }
            return true;
        }
    }
}
