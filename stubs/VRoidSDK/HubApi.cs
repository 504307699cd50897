// Stand-in for the VRoid SDK: the hub, which is the .vrm files of the folder that VROID_HUB_DIR names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pixiv.VroidSdk.Api.DataModel;

namespace Pixiv.VroidSdk.Api
{
    // A model's id and name are its file name without ".vrm"; its portrait is a .png of the same name beside it.
    public static class HubApi
    {
        private const string DirVariable = "VROID_HUB_DIR";

        private static string Dir
        {
            get { return Environment.GetEnvironmentVariable(DirVariable); }
        }

        /// <summary>
        /// Here the list is returned at once from the folder, sorted by ordinal file name, and is
        /// empty when the variable is unset or the folder is missing. The SDK gets the list from
        /// the hub over the network.
        /// </summary>
        public static List<CharacterModel> GetCharacterModels()
        {
            var dir = Dir;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return new List<CharacterModel>();
            return Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetExtension(f), ".vrm", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(Model)
                .ToList();
        }

        public static CharacterModelDetail GetCharacterModelDetail(string id)
        {
            var path = ModelPath(id);
            return path == null ? null : new CharacterModelDetail { character_model = Model(path) };
        }

        public static byte[] DownloadModel(string id)
        {
            var path = ModelPath(id);
            return path == null ? null : File.ReadAllBytes(path);
        }

        private static string ModelPath(string id)
        {
            var dir = Dir;
            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(id) || id != Path.GetFileName(id))
                return null;
            var path = Path.Combine(dir, id + ".vrm");
            return File.Exists(path) ? path : null;
        }

        private static CharacterModel Model(string path)
        {
            var id = Path.GetFileNameWithoutExtension(path);
            var png = Path.ChangeExtension(path, ".png");
            return new CharacterModel
            {
                id = id,
                character = new Character { name = id },
                portrait_image = new PortraitImage { sq150 = new WebImage { url = File.Exists(png) ? png : "" } }
            };
        }
    }
}
