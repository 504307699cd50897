// Stand-in for Unity's engine: which fields Unity serializes, their defaults, and Instantiate's clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        // Public fields and [SerializeField] private ones, of a type that Unity serializes.
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var fields))
                    return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType))
                            list.Add(f);
                    }
                }
                fields = list.ToArray();
                s_fields[type] = fields;
                return fields;
            }
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1)
                return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return t.GetGenericArguments()[0];
            return null;
        }

        internal static bool IsSerializable(Type t)
        {
            var e = ElementType(t);
            if (e != null)
                return ElementType(e) == null && IsSerializable(e);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t.IsGenericTypeDefinition)
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        private static bool IsPlainClass(Type t)
        {
            return !t.IsValueType && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && ElementType(t) == null;
        }

        internal static object New(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        // As after Unity's deserialization: null strings become "", null lists and arrays empty, null classes new.
        internal static void FillDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > MaxDepth)
                return;
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string))
                        v = "";
                    else if (t.IsArray)
                        v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (ElementType(t) != null)
                        v = New(t);
                    else if (IsPlainClass(t) && depth < MaxDepth)
                        v = New(t);
                    if (v != null)
                        f.SetValue(obj, v);
                }
                if (v != null && IsPlainClass(t))
                {
                    FillDefaults(v, depth + 1);
                }
                else if (v is IList list && ElementType(t) is Type et && IsPlainClass(et))
                {
                    foreach (var item in list)
                        FillDefaults(item, depth + 1);
                }
            }
        }

        internal static void CopyFields(object from, object to, Func<Object, Object> remap, int depth = 0)
        {
            foreach (var f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, remap, depth));
        }

        private static object Copy(object value, Type type, Func<Object, Object> remap, int depth)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return remap(o);
            if (value is string || type.IsPrimitive || type.IsEnum)
                return value;
            var et = ElementType(type);
            if (et != null)
            {
                var src = (IList)value;
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(et, src.Count);
                    for (var i = 0; i < src.Count; i++)
                        arr.SetValue(Copy(src[i], et, remap, depth), i);
                    return arr;
                }
                var dst = (IList)New(type);
                foreach (var item in src)
                    dst.Add(Copy(item, et, remap, depth));
                return dst;
            }
            if (depth >= MaxDepth)
                return type.IsValueType ? value : null;
            var copy = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(value.GetType()) : New(value.GetType());
            CopyFields(value, copy, remap, depth + 1);
            return copy;
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var asset = (Object)SerializedFields.New(original.GetType());
                SerializedFields.CopyFields(original, asset, x => x);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>();
            var root = Build(sourceGo, null, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component && !(pair.Key is Transform) || pair.Key is RectTransform)
                    SerializedFields.CopyFields(pair.Key, pair.Value, x => x != null && map.TryGetValue(x, out var m) ? m : x);
            }
            foreach (var c in map.Values.OfType<Component>())
                SerializedFields.FillDefaults(c);
            root.name = sourceGo.name + "(Clone)";
            var t = root.transform;
            if (worldSpace && parent != null)
            {
                t.position = sourceGo.transform.position;
                t.rotation = sourceGo.transform.rotation;
            }
            if (parent != null)
                t.SetParent(parent, worldSpace);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            Lifecycle.Refresh(root);
            return original is Component ? map[original] : root;
        }

        private static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.layer = src.layer;
            go.tag = src.tag;
            if (!src.activeSelf)
                go.SetActive(false);
            map[src] = go;
            var st = src.transform;
            var t = st is RectTransform ? go.AddComponentSilently(typeof(RectTransform)) as Transform : go.transform;
            if (parent != null)
                t.SetParent(parent, false);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            map[st] = t;
            foreach (var c in src.components.Skip(1).ToArray())
            {
                if (c == null || c.destroyed)
                    continue;
                var copy = go.AddComponentSilently(c.GetType());
                if (c is Behaviour b && !b.enabled)
                    ((Behaviour)copy).SetEnabledSilently(false);
                map[c] = copy;
            }
            foreach (var child in st.children.ToArray())
                Build(child.gameObject, t, map);
            return go;
        }
    }
}
