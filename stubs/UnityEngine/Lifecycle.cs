// Stand-in for Unity's engine: the script lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy) and its messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every registered MonoBehaviour in a list and sends its messages by reflection: Refresh
    /// sends Awake once, when the object is first active, and OnEnable or OnDisable as the enabled
    /// state changes; Each sends Start once per script, then a named message to started, running
    /// scripts; Destroyed sends OnDestroy only to awoken scripts. Lookups are cached per type and
    /// name, misses included, and search up to MonoBehaviour for parameterless methods.
    /// </summary>
    internal static class Lifecycle
    {
        internal static readonly List<Component> all = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour)
                all.Add(c);
        }

        internal static MethodInfo Find(Type type, string name)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((type, name), out var m))
                    return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                    if (m != null)
                        break;
                }
                s_methods[(type, name)] = m;
                return m;
            }
        }

        internal static bool Has(Component c, string name)
        {
            return Find(c.GetType(), name) != null;
        }

        // Calls a message on a script as Unity does; an exception is logged and the frame goes on.
        internal static object Send(Component c, string name)
        {
            var m = Find(c.GetType(), name);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void Refresh(GameObject go)
        {
            var list = new List<GameObject>();
            GameObject.Flatten(go, list);
            foreach (var g in list)
            {
                foreach (var c in g.components.ToArray())
                    Refresh(c);
            }
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed || !(c is Behaviour))
                return;
            var active = c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                    Send(c, "Awake");
                if (c.destroyed)
                    return;
                active = c.gameObject.activeInHierarchy;
            }
            var on = active && ((Behaviour)c).enabled;
            if (on && !c.running)
            {
                c.running = true;
                if (c is MonoBehaviour)
                    Send(c, "OnEnable");
            }
            else if (!on && c.running)
            {
                Disable(c, !active);
            }
        }

        internal static void Disable(Component c, bool stopCoroutines)
        {
            if (c.running)
            {
                c.running = false;
                if (c is MonoBehaviour)
                    Send(c, "OnDisable");
            }
            if (stopCoroutines && c is MonoBehaviour mb)
                Coroutines.Stop(mb, x => true);
        }

        internal static void Destroyed(Component c)
        {
            if (c.awoken && c is MonoBehaviour)
                Send(c, "OnDestroy");
            all.Remove(c);
            if (c is MonoBehaviour mb)
                Invokes.Cancel(mb, null);
        }

        internal static void Each(string message, bool start)
        {
            foreach (var c in all.ToArray())
            {
                if (c.destroyed || !c.running)
                    continue;
                if (start)
                {
                    if (c.started)
                        continue;
                    c.started = true;
                    if (Send(c, "Start") is System.Collections.IEnumerator routine)
                        ((MonoBehaviour)c).StartCoroutine(routine);
                }
                else if (c.started && Has(c, message))
                {
                    Send(c, message);
                }
            }
        }
    }
}
