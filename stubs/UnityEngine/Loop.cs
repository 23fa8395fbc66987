// Stand-in for the engine's player loop and Time. EngineLoop is the entry for the host and tests:
// each frame advances Time, runs the work posted to the loop's SynchronizationContext, then Start,
// Update, coroutines, invokes and deferred destroys, and sleeps to Application.targetFrameRate.
// Message methods (Awake, Start, Update...) are found by reflection at any access level and run
// with the loop's SynchronizationContext installed, so `async void` continuations come back to
// the loop. Exceptions they throw are logged, as the engine does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class EngineLoop
    {
        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float next, rate; }

        sealed class LoopContext : SynchronizationContext
        {
            readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
            public override SynchronizationContext CreateCopy() => this;
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == loopThread) { d(state); return; }
                Exception error = null;
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } catch (Exception e) { error = e; } finally { done.Set(); } }, state);
                    done.Wait();
                }
                if (error != null) throw new TargetInvocationException(error);
            }
            internal void Drain()
            {
                KeyValuePair<SendOrPostCallback, object>[] items;
                lock (queue) { items = queue.ToArray(); queue.Clear(); }
                foreach (var item in items)
                    try { item.Key(item.Value); } catch (Exception e) { Debug.LogException(e); }
            }
            internal void Clear() { lock (queue) queue.Clear(); }
        }

        static readonly object sync = new object();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods = new ConcurrentDictionary<(Type, string), MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread loopThread;
        static double lastFrameStart = -1;
        static int frameCount;
        static volatile bool quitRequested;
        static int exitCode;

        // Runs frames until the frame in which Application.Quit was called has ended; then calls
        // OnApplicationQuit on every live component, destroys every object (OnDisable, OnDestroy)
        // as the engine does when it shuts down, and returns the exit code.
        // A host run caps an unset targetFrameRate at the platform default of 60, so an idle player
        // does not spin; tests' frames run uncapped.
        public static int Run()
        {
            do Frame(60); while (!quitRequested);
            foreach (var mb in Snapshot(behaviours))
                if (!mb.destroyed && mb.awoken) CallMessage(mb, "OnApplicationQuit");
            DestroyAll();
            return exitCode;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame(0);
        }

        // Runs frames until the condition holds (checked before each frame); false after timeoutSeconds.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                if (condition()) return true;
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds) return false;
                Frame(0);
            }
        }

        // Destroys every object (OnDisable/OnDestroy, no OnApplicationQuit) and clears the quit
        // request, posted work, time, targetFrameRate, the scene record, the last opened URL, the copy
        // buffer, Input and Screen, and makes PlayerPrefs reload from disk on their next use.
        public static void Reset()
        {
            DestroyAll();
            lock (sync) { objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear(); }
            context.Clear();
            quitRequested = false;
            exitCode = 0;
            Time.time = Time.deltaTime = 0;
            frameCount = 0;
            lastFrameStart = -1;
            Application.targetFrameRate = -1;
            Application.LastOpenedURL = null;
            SceneManager.LastLoadedScene = null;
            GUIUtility.systemCopyBuffer = "";
            PlayerPrefs.Unload();
            Input.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
        }

        internal static void RequestQuit(int code) { exitCode = code; quitRequested = true; }

        static void Frame(int platformRate)
        {
            var frameStart = clock.Elapsed.TotalSeconds;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            loopThread = Thread.CurrentThread;
            try
            {
                // Time.deltaTime is the raw wall-clock gap between frame starts, with no
                // Time.maximumDeltaTime cap and no timeScale, unlike Unity, which clamps and
                // scales it; a frame after a long pause gets the whole gap.
                Time.deltaTime = lastFrameStart < 0 ? 0 : (float)(frameStart - lastFrameStart);
                Time.time += Time.deltaTime;
                lastFrameStart = frameStart;
                frameCount++;
                Input.BeginFrame();
                context.Drain();
                var mbs = Snapshot(behaviours);
                foreach (var mb in mbs)
                    if (!mb.destroyed && !mb.started && mb.awoken && mb.isActiveAndEnabled) { mb.started = true; CallMessage(mb, "Start"); }
                // Only Start and Update are sent here; Unity's FixedUpdate and LateUpdate never
                // run in this stub.
                foreach (var mb in mbs)
                    if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) CallMessage(mb, "Update");
                RunCoroutines();
                RunInvokes();
                foreach (var obj in Snapshot(pendingDestroy)) Object.DestroyImmediate(obj);
                lock (sync) pendingDestroy.Clear();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            var rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : platformRate;
            if (rate > 0)
            {
                var rest = 1.0 / rate - (clock.Elapsed.TotalSeconds - frameStart);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        static T[] Snapshot<T>(List<T> list) { lock (sync) return list.ToArray(); }

        static void DestroyAll()
        {
            foreach (var go in Roots()) go.DestroyNow();
        }

        internal static void Register(GameObject go) { lock (sync) objects.Add(go); }
        internal static void Register(MonoBehaviour mb) { lock (sync) behaviours.Add(mb); }
        internal static void Unregister(GameObject go) { lock (sync) objects.Remove(go); }

        internal static void Unregister(MonoBehaviour mb)
        {
            StopCoroutines(mb, null);
            lock (sync) { behaviours.Remove(mb); invokes.RemoveAll(e => e.owner == (object)mb); }
        }

        internal static GameObject[] Roots()
        {
            lock (sync) return objects.Where(go => !go.destroyed && go.components.Count > 0 && go.transform.parentTransform == null).ToArray();
        }

        internal static void DestroyLater(Object obj) { lock (sync) pendingDestroy.Add(obj); }

        static MethodInfo FindMethod(Type type, string name) =>
            methods.GetOrAdd((type, name), _ =>
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
                    if (m != null) return m;
                }
                return null;
            });

        internal static void CallMessage(MonoBehaviour mb, string name)
        {
            var method = FindMethod(mb.GetType(), name);
            if (method == null) return;
            var previous = SynchronizationContext.Current;
            if (previous != context) SynchronizationContext.SetSynchronizationContext(context);
            // A message method that returns IEnumerator, such as IEnumerator Start, is called and
            // its enumerator dropped, so its body never runs; Unity starts such a method as a
            // coroutine.
            try { method.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            finally { if (previous != context) SynchronizationContext.SetSynchronizationContext(previous); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            lock (sync) coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in Snapshot(coroutines))
                if (c.owner == (object)owner && (routine == null || c.stack.Contains(routine))) c.done = true;
        }

        // Runs a coroutine up to its next yield: null (or anything else) waits a frame,
        // WaitForSeconds waits on Time.time, an IEnumerator runs nested, a Coroutine is waited for.
        static void Step(Coroutine c)
        {
            c.lastFrame = frameCount;
            c.waitFor = null;
            c.wakeTime = 0;
            while (c.stack.Count > 0 && !c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); break; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: c.wakeTime = Time.time + w.seconds; return;
                    case Coroutine other: c.waitFor = other; return;
                    default: return;
                }
            }
            c.done = true;
        }

        static void RunCoroutines()
        {
            foreach (var c in Snapshot(coroutines))
            {
                if (c.done || c.owner.destroyed || c.lastFrame == frameCount) continue;
                if ((c.waitFor != null && !c.waitFor.done) || Time.time < c.wakeTime) continue;
                Step(c);
            }
            lock (sync) coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            lock (sync) invokes.Add(new InvokeEntry { owner = owner, method = method, next = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            lock (sync) invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        static void RunInvokes()
        {
            foreach (var e in Snapshot(invokes))
            {
                if (e.owner.destroyed || Time.time < e.next) continue;
                if (e.rate > 0) e.next += e.rate;
                else lock (sync) invokes.Remove(e);
                if (FindMethod(e.owner.GetType(), e.method) == null)
                    Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called.");
                else CallMessage(e.owner, e.method);
            }
        }
    }
}
