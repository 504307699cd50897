// Stand-in for Unity's engine: coroutines, their yield instructions, AsyncOperation and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < _until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return _predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;
        private Action<AsyncOperation> _completed;

        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public float progress { get; protected set; }

        public bool isDone
        {
            get { return _isDone; }
        }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (_isDone)
                    value(this);
                else
                    _completed += value;
            }
            remove { _completed -= value; }
        }

        // Marks the operation done; the completed event runs on the main thread.
        protected internal void Complete()
        {
            if (_isDone)
                return;
            progress = 1f;
            _isDone = true;
            var cb = _completed;
            _completed = null;
            if (cb != null)
                Host.Post(() => cb(this));
        }

        internal static AsyncOperation Done()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool done;
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in running.ToArray())
            {
                if (c.owner == (object)owner && match(c))
                {
                    c.done = true;
                    running.Remove(c);
                }
            }
        }

        // Runs the routine until its next yield and records what it waits for.
        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done)
                    return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = cur;
                c.yieldFrame = Time.frameCount;
                if (cur is WaitForSeconds w)
                    c.resumeTime = Time.time + w.seconds;
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        private static bool Ready(Coroutine c, int phase)
        {
            var w = c.waitFor;
            switch (phase)
            {
                case 1:
                    return w is WaitForFixedUpdate;
                case 3:
                    return w is WaitForEndOfFrame;
            }
            if (w is WaitForFixedUpdate || w is WaitForEndOfFrame)
                return false;
            if (w is WaitForSeconds)
                return Time.time >= c.resumeTime && c.yieldFrame < Time.frameCount;
            if (w is Coroutine other)
                return other.done;
            if (w is AsyncOperation op)
                return op.isDone;
            return c.yieldFrame < Time.frameCount;
        }

        // phase 1: after FixedUpdate; 2: after Update; 3: end of frame.
        internal static void Run(int phase)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done)
                    continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (Ready(c, phase))
                    Step(c);
            }
        }
    }

    internal static class Invokes
    {
        private class Entry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float rate;
        }

        private static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Clear()
        {
            s_entries.Clear();
        }

        internal static void Add(MonoBehaviour owner, string method, float delay, float rate)
        {
            s_entries.Add(new Entry { owner = owner, method = method, time = Time.time + delay, rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            s_entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static bool Has(MonoBehaviour owner, string method)
        {
            return s_entries.Any(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static void Run()
        {
            foreach (var e in s_entries.ToArray())
            {
                if (e.owner == null)
                {
                    s_entries.Remove(e);
                    continue;
                }
                if (Time.time < e.time || !s_entries.Contains(e))
                    continue;
                if (e.rate < 0f)
                    s_entries.Remove(e);
                else
                    e.time += Mathf.Max(e.rate, 0.0001f);
                Lifecycle.Send(e.owner, e.method);
            }
        }
    }
}
