// Stand-in for UniVRM: VRMMeta and VRMMetaObject, the model's meta (title, author, contact, reference, thumbnail and
// licence fields) as read from extensions.VRM.meta.
using UnityEngine;

namespace VRM
{
    public enum AllowedUser
    {
        OnlyAuthor,
        ExplicitlyLicensedPerson,
        Everyone
    }

    public enum UssageLicense
    {
        Disallow,
        Allow
    }

    public enum LicenseType
    {
        Redistribution_Prohibited,
        CC0,
        CC_BY,
        CC_BY_NC,
        CC_BY_SA,
        CC_BY_NC_SA,
        CC_BY_ND,
        CC_BY_NC_ND,
        Other
    }

    public class VRMMetaObject : ScriptableObject
    {
        public string ExporterVersion;
        public string Title;
        public string Version;
        public string Author;
        public string ContactInformation;
        public string Reference;
        public Texture2D Thumbnail;
        public AllowedUser AllowedUser;
        public UssageLicense ViolentUssage;
        public UssageLicense SexualUssage;
        public UssageLicense CommercialUssage;
        public string OtherPermissionUrl;
        public LicenseType LicenseType;
        public string OtherLicenseUrl;
    }

    public class VRMMeta : MonoBehaviour
    {
        public VRMMetaObject Meta;
    }
}
