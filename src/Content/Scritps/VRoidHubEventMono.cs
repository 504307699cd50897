/*
 * Handles VRoid Hub example events. When a character model's data arrives, it closes the import
 * page, records the model under its id, and pushes the bytes into the avatar import path as a file
 * named after that id.
 */
using Keiwando.NFSO;
using Pixiv.VroidSdk.Api.DataModel;
using UnityEngine;
using VRoidSDK.Examples.Core.Localize;
using VRoidSDK.Examples.CharacterModelExample;

namespace Content.Scritps
{
    public class VRoidHubEventMono: CharacterModelExampleEventHandler
    {
        public override void OnModelLoaded(string modelId, GameObject go)
        {
        }

        public override void OnModelDataLoaded(CharacterModel characterModel, byte[] bytes)
        {
            UIPageCtrl.Instance.HideImportPage();
            var file = new OpenedFile($"{characterModel.id}.olvrm",bytes);
            GlobalResManager.Instance.RegisterVRoidName2WebURL(characterModel.id, characterModel);
            NFSOFileXProcess.PushOpenedFile(file, ItemType.Avator);
        }

        public override void OnLangChanged(Translator.Locales locale)
        {
        }

        public override void HideCharacterModels()
        {
            UIPageCtrl.Instance.HideLoading();
        }
    }
}
