// Stand-in for Unity's engine: Resources.Load over the files of src/Resources, with the plain-text prefab loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        // The Resources folder copied beside the program.
        public static string root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        internal static void ClearCache()
        {
            s_cache.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            var key = (path, type);
            if (s_cache.TryGetValue(key, out var cached) && cached != null)
                return cached;
            var obj = LoadFile(path, type);
            if (obj != null)
                s_cache[key] = obj;
            return obj;
        }

        private static Object LoadFile(string path, Type type)
        {
            var dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir))
                return null;
            var name = Path.GetFileName(path);
            var files = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name).ToArray();
            var prefab = files.FirstOrDefault(f => f.EndsWith(".prefab"));
            if (prefab != null && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                if (type == typeof(GameObject) || type == typeof(Object))
                    return PrefabLoader.Load(prefab, name);
                return ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
            }
            var file = files.FirstOrDefault(f => !f.EndsWith(".prefab"));
            if (file == null)
                return null;
            Object asset;
            // When read as plain Object, any file except a prefab becomes a TextAsset of its raw
            // bytes. Unity instead returns an asset of the file's own kind. Types handled by the
            // last branch get a blank object, and their file's content is never read.
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // A ScriptableObject file is read as JSON into a fresh instance, not in Unity's
                // own asset format.
                var so = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(file), so);
                asset = so;
            }
            else if (!type.IsAbstract && typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                // Art and other engine assets: a blank placeholder of the asked type.
                asset = (Object)SerializedFields.New(type);
                SerializedFields.FillDefaults(asset);
            }
            else
            {
                return null;
            }
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// This only runs the garbage collector and returns an operation that is already done.
        /// s_cache keeps every loaded asset alive, so nothing it holds is freed, while Unity
        /// unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            GC.Collect();
            return AsyncOperation.Done();
        }
    }

    // Reads a prefab file: a root line of component types, `child/path: Type, Type` lines and `field = value` lines.
    internal static class PrefabLoader
    {
        private const int FillDepth = 3;
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        private static readonly HashSet<GameObject> s_made = new HashSet<GameObject>();

        internal static Type FindType(string name)
        {
            lock (s_types)
            {
                if (s_types.TryGetValue(name, out var t))
                    return t;
                t = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a =>
                    {
                        try
                        {
                            return a.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            return e.Types.Where(x => x != null);
                        }
                    })
                    .Where(x => typeof(Component).IsAssignableFrom(x) && (x.FullName == name || x.Name == name))
                    .OrderBy(x => x.FullName == name ? 0 : 1)
                    .FirstOrDefault();
                if (t == null)
                    throw new InvalidOperationException("Prefab names an unknown component type: " + name);
                s_types[name] = t;
                return t;
            }
        }

        internal static GameObject Load(string file, string name)
        {
            var root = new GameObject(name, true);
            var current = root;
            var values = new List<(GameObject, string, string)>();
            var first = true;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var eq = line.IndexOf(" = ", StringComparison.Ordinal);
                var colon = line.IndexOf(':');
                if (eq > 0 && (colon < 0 || colon > eq))
                {
                    values.Add((current, line.Substring(0, eq).Trim(), line.Substring(eq + 3).Trim()));
                    continue;
                }
                string types;
                if (colon >= 0)
                {
                    current = Child(root, line.Substring(0, colon).Trim());
                    types = line.Substring(colon + 1);
                }
                else if (first)
                {
                    current = root;
                    types = line;
                }
                else
                {
                    throw new InvalidOperationException("Bad prefab line in " + file + ": " + line);
                }
                first = false;
                foreach (var tn in types.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0))
                {
                    var type = FindType(tn);
                    if (current.GetComponent(type) == null || type == typeof(RectTransform))
                        current.AddComponentSilently(type);
                }
            }
            foreach (var (go, field, value) in values)
                SetValue(root, go, field, value);
            var all = new List<GameObject>();
            GameObject.Flatten(root, all);
            foreach (var go in all)
            {
                foreach (var c in go.components.ToArray())
                    FillReferences(root, c, 0);
            }
            s_made.Clear();
            return root;
        }

        // Finds or makes the child at the path; UI children take RectTransforms like their parent.
        private static GameObject Child(GameObject root, string path)
        {
            var t = root.transform;
            foreach (var part in path.Split('/'))
            {
                var next = t.Find(part);
                if (next == null)
                {
                    var go = new GameObject(part);
                    if (t is RectTransform)
                        go.AddComponentSilently(typeof(RectTransform));
                    go.transform.SetParent(t, false);
                    next = go.transform;
                }
                t = next;
            }
            return t.gameObject;
        }

        // `m_IsActive` is the object's own flag, `m_LocalPosition` its transform's; `a.b` sets field b inside the serialized field a.
        private static void SetValue(GameObject root, GameObject go, string field, string value)
        {
            if (field == "m_IsActive")
            {
                go.SetActive(bool.Parse(value));
                return;
            }
            if (field == "m_LocalPosition")
            {
                go.transform.localPosition = (Vector3)Convert(root, typeof(Vector3), value);
                return;
            }
            var path = field.Split('.');
            foreach (var c in go.components)
            {
                if (SetPath(root, c, path, 0, value))
                    return;
            }
            throw new InvalidOperationException("Prefab sets an unknown field: " + go.name + "." + field);
        }

        private static bool SetPath(GameObject root, object target, string[] path, int i, string value)
        {
            var f = SerializedFields.Fields(target.GetType()).FirstOrDefault(x => x.Name == path[i]);
            if (f == null)
                return false;
            if (i == path.Length - 1)
            {
                f.SetValue(target, Convert(root, f.FieldType, value));
                return true;
            }
            var inner = f.GetValue(target) ?? SerializedFields.New(f.FieldType);
            if (!SetPath(root, inner, path, i + 1, value))
                return false;
            f.SetValue(target, inner);
            return true;
        }

        private static object Convert(GameObject root, Type type, string value)
        {
            var et = SerializedFields.ElementType(type);
            if (et != null && typeof(Object).IsAssignableFrom(et))
            {
                var items = value.Split(',').Select(s => Convert(root, et, s.Trim())).ToArray();
                var list = (IList)SerializedFields.New(type.IsArray ? typeof(List<>).MakeGenericType(et) : type);
                foreach (var i in items)
                    list.Add(i);
                if (!type.IsArray)
                    return list;
                var arr = Array.CreateInstance(et, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var t = value == "." ? root.transform : root.transform.Find(value);
                if (t == null)
                    throw new InvalidOperationException("Prefab names no child " + value);
                return type == typeof(GameObject) ? t.gameObject : (object)t.gameObject.GetComponent(type);
            }
            if (type == typeof(string) && !value.StartsWith("\""))
                return value;
            if (type.IsEnum && !value.StartsWith("\""))
                return Enum.Parse(type, value);
            return JsonConvert.DeserializeObject(value, type, new JsonSerializerSettings { ContractResolver = new FieldResolver(root) });
        }

        // JSON over Unity's serialized fields, where an object reference is the path of a child.
        private sealed class FieldResolver : DefaultContractResolver
        {
            private readonly GameObject _root;

            public FieldResolver(GameObject root)
            {
                _root = root;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return SerializedFields.Fields(type).Select(f =>
                {
                    var p = CreateProperty(f, memberSerialization);
                    p.Readable = p.Writable = true;
                    return p;
                }).ToList();
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                if (typeof(Object).IsAssignableFrom(objectType))
                    contract.Converter = new PathConverter(_root);
                return contract;
            }
        }

        private sealed class PathConverter : JsonConverter
        {
            private readonly GameObject _root;

            public PathConverter(GameObject root)
            {
                _root = root;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return Convert(_root, objectType, (string)reader.Value);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        private static string Key(string name)
        {
            name = name.StartsWith("m_") ? name.Substring(2) : name;
            return name.TrimStart('_').ToLowerInvariant();
        }

        // Fills each null reference field of the project's scripts: a child of that name, else a new child
        // carrying the component, else a placeholder asset. The engine's own components keep Unity's defaults.
        private static void FillReferences(GameObject root, Component c, int depth)
        {
            SerializedFields.FillDefaults(c);
            foreach (var f in SerializedFields.Fields(c.GetType()))
            {
                var t = f.FieldType;
                // In Unity, a reference that the prefab leaves unset stays null. Here it is filled
                // with a named child, a new child or a placeholder, so a script's null checks on
                // such fields see a value that they would not see in the engine.
                if (!typeof(Object).IsAssignableFrom(t) || f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(c) is Object existing && existing != null)
                    continue;
                if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    var named = Named(root, Key(f.Name));
                    if (named != null)
                    {
                        f.SetValue(c, t == typeof(GameObject) ? named : (object)(named.GetComponent(t) ?? (t.IsAbstract ? null : named.AddComponentSilently(t))));
                        continue;
                    }
                    if (depth >= FillDepth || t.IsAbstract)
                        continue;
                    var child = Child(c.gameObject, f.Name);
                    s_made.Add(child);
                    if (t == typeof(GameObject))
                    {
                        f.SetValue(c, child);
                        continue;
                    }
                    var added = child.GetComponent(t) ?? child.AddComponentSilently(t);
                    f.SetValue(c, added);
                    foreach (var nc in child.components.ToArray())
                        FillReferences(root, nc, depth + 1);
                }
                else if (!t.IsAbstract)
                {
                    var asset = (Object)SerializedFields.New(t);
                    asset.name = f.Name;
                    SerializedFields.FillDefaults(asset);
                    f.SetValue(c, asset);
                }
            }
        }

        // Only the children that the file names; those made for other fields are not shared.
        private static GameObject Named(GameObject root, string key)
        {
            var all = new List<GameObject>();
            GameObject.Flatten(root, all);
            return all.Skip(1).FirstOrDefault(g => Key(g.name) == key && !s_made.Contains(g));
        }
    }
}
