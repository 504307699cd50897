// Stand-in for the VRoid SDK examples: the cache of loaded portrait images.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace VRoidSDK.Examples.Core.View.Cache
{
    public class LoadImageCacheStorage
    {
        public static readonly LoadImageCacheStorage Instance = new LoadImageCacheStorage();

        private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();

        // The hub's image urls are local files here; null when there is none.
        public Texture2D Load(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            if (_cache.TryGetValue(url, out var cached) && cached != null)
                return cached;
            if (!File.Exists(url))
                return null;
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(url)))
                return null;
            _cache[url] = texture;
            return texture;
        }
    }
}
