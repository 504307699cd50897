// Stand-in for Unity's engine: the player loop and the small host API that the Player and the tests drive.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
        private static readonly MainThreadContext s_context = new MainThreadContext();
        private static Thread s_mainThread;
        private static float s_fixedAccumulator;
        private static readonly Stopwatch s_watch = Stopwatch.StartNew();
        private static double s_last;

        public static bool quitRequested { get; internal set; }

        internal static bool IsMainThread
        {
            get { return s_mainThread == null || Thread.CurrentThread == s_mainThread; }
        }

        // Makes the calling thread the main thread, with the context that brings awaits back to it.
        public static void Attach()
        {
            s_mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(s_context);
        }

        internal static void Post(Action action)
        {
            s_context.Post(_ => action(), null);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add((obj, Time.time + delay));
        }

        // Runs one frame: FixedUpdate steps, Start, Update, Invoke, coroutines, awaited continuations,
        // LateUpdate, end-of-frame coroutines, then the destroys that are due.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Attach();
            Time.Advance(deltaTime);
            Input.BeginFrame();
            s_fixedAccumulator += Time.deltaTime;
            while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Lifecycle.Each("FixedUpdate", false);
                Coroutines.Run(1);
            }
            Lifecycle.Each("Start", true);
            Lifecycle.Each("Update", false);
            Invokes.Run();
            Coroutines.Run(2);
            s_context.Drain();
            Lifecycle.Each("LateUpdate", false);
            Coroutines.Run(3);
            foreach (var d in s_destroyQueue.ToArray())
            {
                if (d.time <= Time.time)
                {
                    s_destroyQueue.Remove(d);
                    d.obj.DestroyNow();
                }
            }
            Debug.FlushMainThreadLogs();
            Input.EndFrame();
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (var i = 0; i < count && !quitRequested; i++)
                Frame(deltaTime);
        }

        // Runs frames until the given engine time has passed.
        public static void RunFor(float seconds, float deltaTime = 1f / 60f)
        {
            var end = Time.time + seconds;
            while (Time.time < end - 1e-5f && !quitRequested)
                Frame(deltaTime);
        }

        // Runs frames until the condition holds, giving other threads a moment each frame; false on time-out.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 30f, float deltaTime = 1f / 60f)
        {
            var watch = Stopwatch.StartNew();
            var end = Time.time + timeoutSeconds;
            while (!condition())
            {
                if ((Time.time >= end && watch.Elapsed.TotalSeconds >= Math.Min(timeoutSeconds, 5f)) || quitRequested)
                    return false;
                Frame(deltaTime);
                Thread.Sleep(1);
            }
            return true;
        }

        // The real-time loop: frames at up to 60 a second; between frames `between` runs, and the loop
        // ends when it returns false or the application quits.
        public static void Run(Func<bool> between)
        {
            s_last = s_watch.Elapsed.TotalSeconds;
            while (!quitRequested)
            {
                PacedFrame(0.1f);
                if (!between())
                    break;
            }
        }

        // Runs frames of the real-time loop until the given engine time, and as much real time, has passed; `each` runs after each frame.
        public static void RunPaced(float seconds, Action each = null)
        {
            var end = Time.time + seconds;
            s_last = Math.Max(s_last, s_watch.Elapsed.TotalSeconds - 1.0 / 60);
            while (Time.time < end - 1e-5f && !quitRequested)
            {
                PacedFrame(Math.Min(end - Time.time, 0.1f));
                each?.Invoke();
            }
        }

        // Sleeps out the rest of a 60th of a second since the last frame, then runs a frame as long as the real time passed, up to `most`.
        private static void PacedFrame(float most)
        {
            var sleep = s_last + 1.0 / 60 - s_watch.Elapsed.TotalSeconds;
            if (sleep > 0)
                Thread.Sleep((int)(sleep * 1000));
            var now = s_watch.Elapsed.TotalSeconds;
            Frame((float)Math.Min(Math.Max(now - s_last, 0.001), most));
            s_last = now;
        }

        // Ends the application as Unity does: OnApplicationQuit on every script, then the scene unloaded (OnDisable on
        // every object while the whole scene stands, then OnDestroy), then PlayerPrefs saved.
        public static void Quit()
        {
            foreach (var c in Lifecycle.all.ToArray())
            {
                if (!c.destroyed)
                    Lifecycle.Send(c, "OnApplicationQuit");
            }
            foreach (var go in SceneRoots.AllGameObjects())
            {
                foreach (var c in go.components.ToArray())
                    Lifecycle.Disable(c, true);
            }
            foreach (var root in SceneRoots.roots.ToArray())
                root.DestroyNow();
            PlayerPrefs.Save();
            quitRequested = true;
        }

        // Clears the scene, the queues and the clock, so that a test starts from nothing.
        public static void Reset()
        {
            Attach();
            foreach (var root in SceneRoots.roots.ToArray())
                root.DestroyNow();
            SceneRoots.roots.Clear();
            Lifecycle.all.Clear();
            Coroutines.running.Clear();
            Invokes.Clear();
            s_destroyQueue.Clear();
            s_context.Drain();
            s_fixedAccumulator = 0f;
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            Microphone.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s =>
                    {
                        try
                        {
                            d(s);
                        }
                        finally
                        {
                            done.Set();
                        }
                    }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            // Runs what was posted before this call; what those post in turn waits for the next frame.
            internal void Drain()
            {
                var n = _queue.Count;
                for (var i = 0; i < n && _queue.TryDequeue(out var item); i++)
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
