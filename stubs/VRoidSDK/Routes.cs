// Stand-in for the VRoid SDK examples: the character-model example's routes and its event handler.
using System;
using Pixiv.VroidSdk.Api;
using Pixiv.VroidSdk.Api.DataModel;
using UnityEngine;
using VRoidSDK.Examples.Core.Localize;
using VRoidSDK.Examples.Core.View;

namespace VRoidSDK.Examples.CharacterModelExample
{
    public abstract class CharacterModelExampleEventHandler : MonoBehaviour
    {
        public abstract void OnModelLoaded(string modelId, GameObject go);

        public abstract void OnModelDataLoaded(CharacterModel characterModel, byte[] bytes);

        public abstract void OnLangChanged(Translator.Locales locale);

        public abstract void HideCharacterModels();
    }

    public class Routes : MonoBehaviour
    {
        public void ShowCharacterModels()
        {
            var handler = Handler();
            CharacterModelsView.Show(HubApi.GetCharacterModels(), model =>
            {
                if (handler == null)
                    return;
                var bytes = model == null ? null : HubApi.DownloadModel(model.id);
                if (bytes == null)
                    handler.HideCharacterModels();
                else
                    handler.OnModelDataLoaded(model, bytes);
            });
        }

        public void GetCharacterModel(string characterId, Action<CharacterModelDetail, byte[]> onLoaded, Action<string> onTips, Action<float> onProgress)
        {
            var detail = HubApi.GetCharacterModelDetail(characterId);
            if (detail == null)
            {
                onLoaded(null, null);
                return;
            }
            onProgress?.Invoke(0f);
            var bytes = HubApi.DownloadModel(characterId);
            onProgress?.Invoke(100f);
            onLoaded(detail, bytes);
        }

        private CharacterModelExampleEventHandler Handler()
        {
            var handler = GetComponentInParent<CharacterModelExampleEventHandler>();
            if (handler == null)
                handler = GetComponentInChildren<CharacterModelExampleEventHandler>();
            if (handler == null)
                handler = FindObjectOfType<CharacterModelExampleEventHandler>();
            return handler;
        }
    }
}
