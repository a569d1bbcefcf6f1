// Stand-in of the Unity engine: the host that runs the player loop, sends the messages and resets the domain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Timer
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due, Repeat;
        }

        internal sealed class Routine
        {
            public MonoBehaviour Owner;
            public string Name;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public float ResumeAt;
            public int NotBefore;
            public bool EndOfFrame, Done;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Transform> Roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Timer> Timers = new List<Timer>();
        internal static readonly List<Routine> Routines = new List<Routine>();
        internal static bool Building;
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly List<(Object obj, float at)> _delayedDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, Action> _reloaders = new Dictionary<Type, Action>();
        static bool _inFrame;
        static int _frame;
        static double _time;

        public static event Action<float> Ticked;
        public static event Action Resetting;

        #region Main thread

        static readonly List<Action> _queue = new List<Action>();
        static readonly ManualResetEventSlim _queued = new ManualResetEventSlim(false);
        static readonly MainScheduler _scheduler = new MainScheduler();
        static readonly MainContext _context = new MainContext();
        static Thread _loopThread;

        sealed class MainScheduler : TaskScheduler
        {
            protected override void QueueTask(Task task) => Enqueue(() => TryExecuteTask(task));
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => Thread.CurrentThread == _loopThread && TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => null;
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == _loopThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static void Enqueue(Action action)
        {
            lock (_queue)
            {
                _queue.Add(action);
                _queued.Set();
            }
        }

        static void Pump()
        {
            Action[] batch;
            lock (_queue)
            {
                batch = _queue.ToArray();
                _queue.Clear();
                _queued.Reset();
            }
            foreach (var action in batch) Guard(action);
        }

        /// <summary>
        /// Runs host code as the engine runs its callbacks (an input event, say), so that the game
        /// code's task continuations come back to the loop.
        /// </summary>
        public static void OnMain(Action body)
        {
            _loopThread = Thread.CurrentThread;
            var task = new Task(() =>
            {
                var previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(_context);
                try { body(); }
                finally { SynchronizationContext.SetSynchronizationContext(previous); }
            });
            task.RunSynchronously(_scheduler);
            if (task.IsFaulted) Debug.LogException(task.Exception.InnerException);
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        #endregion

        #region Loop

        public static void LoadScene(Action build) => OnMain(() =>
        {
            Building = true;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Building = false; }
            foreach (var b in Behaviours.ToArray()) Wake(b);
        });

        /// <summary>
        /// Each frame runs queued work, then Start, Invoke timers, coroutines, Update, Ticked
        /// handlers, LateUpdate, end-of-frame coroutines and destruction; no FixedUpdate message or
        /// physics step runs, unlike Unity.
        /// </summary>
        public static void Frame(float dt = 1f / 30f)
        {
            // Time moves only by the dt given, never by the wall clock, so Time.time is the sum of
            // the steps and deltaTime is exactly dt, unlike Unity.
            _time += dt;
            Time.time = (float)_time;
            Time.deltaTime = dt;
            _frame++;
            Input.BeginFrame();
            OnMain(() =>
            {
                _inFrame = true;
                try
                {
                    Pump();
                    foreach (var b in Behaviours.ToArray())
                        if (b._awoken && !b._started && b.isActiveAndEnabled)
                        {
                            b._started = true;
                            Send(b, "Start");
                        }
                    foreach (var t in Timers.Where(t => t.Due <= Time.time).OrderBy(t => t.Due).ToArray())
                    {
                        if (!Timers.Contains(t)) continue;
                        if (t.Repeat > 0f) t.Due += t.Repeat;
                        else Timers.Remove(t);
                        Send(t.Owner, t.Method);
                    }
                    // Coroutines waiting on null or WaitForSeconds resume here, before Update,
                    // whereas Unity resumes them after every Update call and before LateUpdate.
                    foreach (var r in Routines.ToArray())
                        if (!r.Done && !r.EndOfFrame && _frame >= r.NotBefore && Time.time >= r.ResumeAt) Step(r);
                    foreach (var b in Behaviours.ToArray())
                        if (b._started && b.isActiveAndEnabled) Send(b, "Update");
                    if (Ticked != null)
                        foreach (Action<float> handler in Ticked.GetInvocationList()) Guard(() => handler(dt));
                    foreach (var b in Behaviours.ToArray())
                        if (b._started && b.isActiveAndEnabled) Send(b, "LateUpdate");
                    foreach (var r in Routines.ToArray())
                        if (!r.Done && r.EndOfFrame && _frame >= r.NotBefore) Step(r);
                    foreach (var d in _delayedDestroy.ToArray())
                        if (d.at <= Time.time)
                        {
                            _delayedDestroy.Remove(d);
                            Destroy(d.obj, 0f);
                        }
                    while (_pendingDestroy.Count > 0)
                    {
                        var batch = _pendingDestroy.ToArray();
                        _pendingDestroy.Clear();
                        foreach (var o in batch) DestroyNow(o);
                    }
                }
                finally { _inFrame = false; }
            });
        }

        public static void Run(float seconds, float dt = 1f / 30f)
        {
            for (int i = (int)Math.Ceiling(seconds / dt - 1e-3); i > 0; i--) Frame(dt);
        }

        public static bool RunUntil(Func<bool> cond, float maxSeconds, float dt = 1f / 30f)
        {
            for (float elapsed = 0f; ; elapsed += dt)
            {
                OnMain(Pump);
                if (cond()) return true;
                if (elapsed >= maxSeconds) return false;
                _queued.Wait(1);
                Frame(dt);
            }
        }

        public static void ApplicationPause(bool paused) => Broadcast("OnApplicationPause", paused);

        public static void ApplicationFocus(bool focused) => Broadcast("OnApplicationFocus", focused);

        /// <summary>
        /// OnGUI is sent once per call here, whereas Unity may call it several times a frame, once
        /// per GUI event.
        /// </summary>
        public static void DrawGUI() => Broadcast("OnGUI");

        static void Broadcast(string message, params object[] args) => OnMain(() =>
        {
            foreach (var b in Behaviours.ToArray())
                if (b._awoken && b.isActiveAndEnabled) Send(b, message, args);
        });

        #endregion

        #region Messages and lifecycle

        internal static MethodInfo Method(Type type, string name, int argc)
        {
            lock (_methods)
            {
                if (!_methods.TryGetValue((type, name, argc), out var m))
                {
                    for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == argc);
                    _methods[(type, name, argc)] = m;
                }
                return m;
            }
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var m = Method(b.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                if (m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine && message == "Start")
                    b.StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (b._destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b._live && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._live = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (!b._live) return;
            b._live = false;
            Send(b, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!b.enabled) Sleep(b);
            else if (!Building && b._awoken) Wake(b);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (!active) SleepTree(go);
            else if (!Building) WakeTree(go);
        }

        static void WakeTree(GameObject go)
        {
            if (go._destroyed || !go.activeInHierarchy) return;
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour b) Wake(b);
            foreach (var child in go.transform._children.ToArray())
                if (child.gameObject._activeSelf) WakeTree(child.gameObject);
        }

        static void SleepTree(GameObject go)
        {
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour b)
                {
                    Sleep(b);
                    b.StopAllCoroutines();
                }
            foreach (var child in go.transform._children.ToArray())
                if (child.gameObject._activeSelf) SleepTree(child.gameObject);
        }

        internal static void Step(Routine r)
        {
            while (!r.Done)
            {
                if (r.Stack.Count == 0)
                {
                    Stop(r);
                    return;
                }
                var top = r.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(r);
                    return;
                }
                if (r.Done) return;
                if (!moved)
                {
                    r.Stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner)
                {
                    r.Stack.Push(inner);
                    continue;
                }
                // Any other yielded value, such as an AsyncOperation or a WaitForFixedUpdate,
                // waits just one frame here, unlike Unity, which waits for the operation to finish
                // or for the next fixed step.
                r.EndOfFrame = y is WaitForEndOfFrame;
                r.NotBefore = r.EndOfFrame && _inFrame ? _frame : _frame + 1;
                r.ResumeAt = y is WaitForSeconds w ? Time.time + w._seconds : 0f;
                return;
            }
        }

        internal static void Stop(Routine r)
        {
            r.Done = true;
            Routines.Remove(r);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj._destroyed) return;
            if (delay > 0f) _delayedDestroy.Add((obj, Time.time + delay));
            else if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj);
        }

        static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                Subtree(go, all);
                var components = all.SelectMany(g => g._components).ToArray();
                foreach (var c in components)
                    if (c is MonoBehaviour b) Sleep(b);
                foreach (var c in components)
                    if (c is MonoBehaviour b && b._awoken) Send(b, "OnDestroy");
                foreach (var c in components) Forget(c);
                foreach (var g in all)
                {
                    g._destroyed = true;
                    Objects.Remove(g);
                }
                (go.transform._parent is null ? Roots : go.transform._parent._children).Remove(go.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here, whereas Unity logs an error and
                // asks for the GameObject to be destroyed instead.
                if (c is Transform) return;
                if (c is MonoBehaviour b)
                {
                    Sleep(b);
                    if (b._awoken) Send(b, "OnDestroy");
                }
                Forget(c);
                c._gameObject._components.Remove(c);
            }
            else o._destroyed = true;
        }

        static void Subtree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform._children) Subtree(child.gameObject, all);
        }

        static void Forget(Component c)
        {
            c._destroyed = true;
            if (!(c is MonoBehaviour b)) return;
            Behaviours.Remove(b);
            Timers.RemoveAll(t => ReferenceEquals(t.Owner, b));
            foreach (var r in Routines.Where(r => ReferenceEquals(r.Owner, b)).ToArray()) Stop(r);
        }

        #endregion

        #region Reset

        /// <summary>
        /// Drops every scene object, timer, coroutine, queued action and engine static, then resets
        /// the statics of the assembly named Game; Unity itself has no such call.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in Objects)
            {
                go._destroyed = true;
                foreach (var c in go._components) c._destroyed = true;
            }
            Objects.Clear();
            Roots.Clear();
            Behaviours.Clear();
            Timers.Clear();
            Routines.Clear();
            _pendingDestroy.Clear();
            _delayedDestroy.Clear();
            lock (_queue)
            {
                _queue.Clear();
                _queued.Reset();
            }
            Building = false;
            _frame = 0;
            _time = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            PlayerPrefs.Clear();
            Input.Clear();
            Cursor.Clear();
            Debug.Clear();
            Random.Clear();
            QualitySettings.Clear();
            Resources.Clear();
            RenderTexture.Clear();
            EventSystem.current = null;
            if (Resetting != null)
                foreach (Action handler in Resetting.GetInvocationList()) Guard(handler);
            ReloadDomain();
        }

        static void ReloadDomain()
        {
            // Only an assembly named Game is reset, so statics in any other loaded assembly keep
            // their values across Reset.
            var game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game");
            if (game == null) return;
            Type[] types;
            try { types = game.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var all = new List<Type>();
            foreach (var type in types)
            {
                if (!type.ContainsGenericParameters && !all.Contains(type)) all.Add(type);
                for (var b = type.BaseType; b != null; b = b.BaseType)
                    if (b.IsGenericType && !b.ContainsGenericParameters && b.Assembly == game && !all.Contains(b)) all.Add(b);
            }
            foreach (var type in all)
            {
                if (!_reloaders.TryGetValue(type, out var reload)) _reloaders[type] = reload = Reloader(type);
                Guard(reload);
            }
        }

        /// <summary>
        /// Zeroes every static field that is neither a constant nor RVA data, then calls the type's
        /// static constructor directly, so field initializers run again; a type without one is only
        /// zeroed.
        /// </summary>
        static Action Reloader(Type type)
        {
            var method = new DynamicMethod("Reload", null, Type.EmptyTypes, typeof(EngineHost).Module, true);
            var il = method.GetILGenerator();
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && (f.Attributes & FieldAttributes.HasFieldRVA) == 0)
                {
                    il.Emit(OpCodes.Ldsflda, f);
                    il.Emit(OpCodes.Initobj, f.FieldType);
                }
            if (type.TypeInitializer != null) il.Emit(OpCodes.Call, type.TypeInitializer);
            il.Emit(OpCodes.Ret);
            return (Action)method.CreateDelegate(typeof(Action));
        }

        #endregion
    }
}
