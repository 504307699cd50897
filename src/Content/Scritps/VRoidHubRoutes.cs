/*
 * Static entry points that show the VRoidHubController page on each call and hand the request to
 * the Routes component found in its children. The page must contain such a component.
 */
using Pixiv.VroidSdk.Api.DataModel;
using VRoidSDK.Examples.CharacterModelExample;

namespace Content.Scritps
{
    public class VRoidHubRoutes
    {
        public static void ShowCharacterModels()
        {
            UIPageCtrl.Instance.ShowPage("VRoidHubController", false).GetComponentInChildren<Routes>().ShowCharacterModels();
        }
        public static void GetCharacterModel(string charactorId, System.Action<CharacterModelDetail, byte[]> onGetCharacterModelData, System.Action<string>  onTips,System.Action<float> onProgress)
        {
            UIPageCtrl.Instance.ShowPage("VRoidHubController", false).GetComponentInChildren<Routes>().GetCharacterModel(charactorId, onGetCharacterModelData, onTips,onProgress);
        }
    }
}
