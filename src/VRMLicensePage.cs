using Content.Scritps;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRM;

/// <summary>
/// Shows a VRM model's meta: its title, author and the licence terms the author set. Closing
/// the page is how the user takes note of them.
/// </summary>
public class VRMLicensePage : MonoBehaviour
{
    public RawImage thumbnail;
    public TMP_Text title;
    public TMP_Text version;
    public TMP_Text author;
    public TMP_Text contactInformation;
    public TMP_Text reference;
    public TMP_Text allowedUser;
    public TMP_Text violentUssage;
    public TMP_Text sexualUssage;
    public TMP_Text commercialUssage;
    public TMP_Text otherPermissionUrl;
    public TMP_Text licenseType;
    public TMP_Text otherLicenseUrl;
    public GameObject clostBen;
    public GameObject back;

    void Start()
    {
        MILAREL.UI.UGUIEventListener.Get(clostBen).onClick += OnClose;
        MILAREL.UI.UGUIEventListener.Get(back).onClick += OnClose;
    }

    private void OnClose(GameObject obj)
    {
        UIPageCtrl.Instance.HidePage(nameof(VRMLicensePage));
    }

    /// <summary>
    /// A model without meta has nothing to show, so the page hides again.
    /// </summary>
    public void ShowLicense(VRMMeta vrmMeta)
    {
        if (vrmMeta == null || vrmMeta.Meta == null)
        {
            UIPageCtrl.Instance.HidePage(nameof(VRMLicensePage));
            return;
        }

        var meta = vrmMeta.Meta;
        thumbnail.texture = meta.Thumbnail;
        title.text = meta.Title;
        version.text = meta.Version;
        author.text = meta.Author;
        contactInformation.text = meta.ContactInformation;
        reference.text = meta.Reference;
        allowedUser.text = meta.AllowedUser.ToString();
        violentUssage.text = meta.ViolentUssage.ToString();
        sexualUssage.text = meta.SexualUssage.ToString();
        commercialUssage.text = meta.CommercialUssage.ToString();
        otherPermissionUrl.text = meta.OtherPermissionUrl;
        licenseType.text = meta.LicenseType.ToString();
        otherLicenseUrl.text = meta.OtherLicenseUrl;
    }
}
