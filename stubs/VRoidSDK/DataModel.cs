// Stand-in for the VRoid SDK: the hub's data model of a character model.
namespace Pixiv.VroidSdk.Api.DataModel
{
    public class CharacterModel
    {
        public string id;
        public Character character;
        public PortraitImage portrait_image;
    }

    public class Character
    {
        public string name;
    }

    public class PortraitImage
    {
        public WebImage sq150;
    }

    public class WebImage
    {
        public string url;
    }

    public class CharacterModelDetail
    {
        public CharacterModel character_model;
    }
}
