/*
 * Loads PMX models and gives every returned model root a CrossAnimPlayerDriver, the component
 * AvatarUtil looks up on targets. LoadAvatarModelData picks its physics setup from
 * DebugSetting.physicType. The other two loaders attach no physics here. ExportSMRS goes the other
 * way, handing skinned meshes to PmxExporter and returning its result string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ADBRuntime.Mono;
using LibMMD.Unity3D;
using LibMMDBulletPhysics.Unity3D;
using System.Threading.Tasks;
using UnityEngine;

namespace Content.Scritps
{
    public class LogicPMXModelLoader
    {
        public static async Task<Transform> LoadPMXModelData(string file, byte[] datas, bool meshSplit = false)
        {
            var model = await PMXModelLoader.LoadPMXModelData(file, datas, meshSplit);

            model.gameObject.AddComponent<CrossAnimPlayerDriver>();
            return model;
        }

        public static async Task<Transform> LoadPMXModel(
            string resItemResUrl, bool meshSplit = false)
        {
            var model = await PMXModelLoader.LoadPMXModelTrans(resItemResUrl, meshSplit: meshSplit);
            model.gameObject.AddComponent<CrossAnimPlayerDriver>();
            return model;
        }

        public static async Task<Transform> LoadAvatarModelData(string file, byte[] datas = null, bool meshSplit = false)
        {
            var modelName = Path.GetFileNameWithoutExtension(file);

            Transform modelTran = null;

            // Bullet physics needs its own MmdModelObject, so that path bypasses PMXModelLoader
            // entirely and adds MmdModelMotion to the new object.
            if (DebugSetting.physicType == PhysicType.Bullet)
            {
                GameObject gameObject = LibMMDBulletPhysics.Unity3D.MmdModelObject.CreateGameObject("MmdGameObject");
                var mmdGameObject = gameObject.GetComponent<LibMMDBulletPhysics.Unity3D.MmdModelObject>();
                await mmdGameObject.LoadModel(file, datas, meshSplit);
                mmdGameObject.gameObject.AddComponent<LibMMDBulletPhysics.Unity3D.MmdModelMotion>();
                modelTran = mmdGameObject.transform;
            }
            else
            {
                // For every other physics type, the components are attached in the callback that
                // PMXModelLoader runs with the loaded model.
                modelTran = await PMXModelLoader.LoadPMXModelData(file, datas, meshSplit, model =>
                {
                    switch (DebugSetting.physicType)
                    {
                        case PhysicType.Unity:
                            UnityPhysicUtil.AttachPhysicComponents(model.bones, model);
                            break;
                        case PhysicType.ADB:
                            ADBPMXRuntimeGenerate.Generate(
                                model.bones, model);
                            break;
                        case PhysicType.VRM:
                        {
                            PMXSpringUtility.LoadSecondary(model.ModelRootTransform, model);
                        }
                            break;
                        case PhysicType.MagicCloth2:
                        {
                            PMXMagicClothUtiil.LoadSecondary(model.ModelRootTransform, model);
                        }
                            break;
                        // Bullet was already handled by the branch above, so here it and any
                        // unlisted type add no physics.
                        default:
                        case PhysicType.Bullet:
                            break;
                    }
                });
            }

            // Both branches must yield a root that carries an Animator. Root motion is enabled so
            // that animation moves the model's transform.
            modelTran.GetComponent<Animator>().applyRootMotion = true;


            
            
            // The driver is added last, after physics and the Animator setting.
            modelTran.gameObject.AddComponent<CrossAnimPlayerDriver>();
            return modelTran;
        }


        public static async Task<string> ExportSMRS(List<SkinnedMeshRenderer> skins, string dir, string fileName)
        {
            return new COM3D2.ModelExportMMD.PmxExporter(dir, fileName, "ExportFromVRDancer").Export(skins);
        }
    }
}
