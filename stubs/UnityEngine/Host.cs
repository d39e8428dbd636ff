// Stand-in for the Unity player that hosts the game: boot (runtime-initialize methods in load-type order, the level),
// frames through the player loop, the MonoBehaviour lifecycle and coroutines. Host-side: only the example and the tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int Loading;
        internal static Assembly[] Assemblies = new Assembly[0];
        private static float FixedTimeLeft;

        /// <summary>Starts the game as the Unity player does, with the given level prefab as its scene.</summary>
        public static void Boot(Assembly game, string levelPrefab = null)
        {
            Quit();
            Assemblies = new[] { game, typeof(Host).Assembly };
            LowLevel.PlayerLoop.SetPlayerLoop(LowLevel.PlayerLoop.GetDefaultPlayerLoop());
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            if (levelPrefab != null) Object.Instantiate(Prefab.Load(levelPrefab));
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>Quits: raises Application.quitting, then every object is destroyed.</summary>
        public static void Quit()
        {
            Application.RaiseQuitting();
            foreach (var go in Objects.ToArray()) Destroy(go);
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            Time.Reset();
            Input.Reset();
            FixedTimeLeft = 0;
        }

        public static void Frame()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            foreach (var b in Behaviours.ToArray())
            {
                if (b.IsOn && !b.Started)
                {
                    b.Started = true;
                    Send(b, "Start");
                }
            }
            Run(LowLevel.PlayerLoop.Current);
        }

        private static void Run(PlayerLoopSystem system)
        {
            try
            {
                system.updateDelegate?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            foreach (var sub in system.subSystemList ?? new PlayerLoopSystem[0]) Run(sub);
        }

        private static void RunInitializers(params RuntimeInitializeLoadType[] loadTypes)
        {
            foreach (var loadType in loadTypes)
            {
                var methods = Assemblies.SelectMany(a => a.GetTypes())
                    .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType);
                foreach (var method in methods.ToArray()) method.Invoke(null, null);
            }
        }

        internal static PlayerLoopSystem DefaultLoop()
        {
            PlayerLoopSystem System(Type type, PlayerLoopSystem.UpdateFunction update) => new PlayerLoopSystem { type = type, updateDelegate = update };
            PlayerLoopSystem Group(Type type, params PlayerLoopSystem[] subs) => new PlayerLoopSystem { type = type, subSystemList = subs };
            // Only the FixedUpdate, Update and PreLateUpdate groups exist, each with the script
            // systems named here; Unity's default loop has many more groups and systems.
            return Group(null,
                Group(typeof(PlayerLoop.FixedUpdate), System(typeof(PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate), FixedSteps)),
                Group(typeof(PlayerLoop.Update),
                    System(typeof(PlayerLoop.Update.ScriptRunBehaviourUpdate), () => SendAll("Update")),
                    System(typeof(PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate), RunCoroutines)),
                Group(typeof(PlayerLoop.PreLateUpdate), System(typeof(PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate), () => SendAll("LateUpdate"))));
        }

        private static void FixedSteps()
        {
            FixedTimeLeft += Time.deltaTime;
            while (FixedTimeLeft >= Time.fixedDeltaTime - 1e-6f)
            {
                FixedTimeLeft -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.InFixedStep = false;
            }
        }

        private static void SendAll(string message)
        {
            foreach (var b in Behaviours.ToArray())
                if (b.IsOn && b.Started) Send(b, message);
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                // A message method that returns IEnumerator is only called and its return value
                // dropped, whereas Unity runs an IEnumerator Start as a coroutine.
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            var order = Order(behaviour);
            int index = Behaviours.FindIndex(b => Order(b) > order);
            Behaviours.Insert(index < 0 ? Behaviours.Count : index, behaviour);
            if (Loading == 0) Refresh(behaviour);
        }

        private static int Order(MonoBehaviour b) => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        /// <summary>Runs Awake, OnEnable and OnDisable as the behaviour's enabled state and its object's activity call for.</summary>
        internal static void Refresh(MonoBehaviour b)
        {
            if (Loading > 0 || b.Destroyed) return;
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.Awoken)
            {
                b.Awoken = true;
                Send(b, "Awake");
            }
            bool on = active && b.enabled && !b.Destroyed;
            if (on == b.IsOn || !b.Awoken) return;
            b.IsOn = on;
            Send(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var b in go.Components.OfType<MonoBehaviour>().ToArray()) Refresh(b);
            foreach (var child in go.transform.Children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(IEnumerable<MonoBehaviour> loaded)
        {
            foreach (var b in loaded.OrderBy(Order).ToArray()) Refresh(b);
        }

        /// <summary>
        /// All of it happens at once, children, components, OnDisable and OnDestroy included, while
        /// Unity's Object.Destroy leaves the object in place until after the current frame's update
        /// loop.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.Destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToArray()) Destroy(child.gameObject);
                foreach (var c in go.Components.ToArray()) Destroy(c);
                go.transform.parent?.Children.Remove(go.transform);
                Objects.Remove(go);
            }
            else if (obj is MonoBehaviour b)
            {
                if (b.IsOn) Send(b, "OnDisable");
                if (b.Awoken) Send(b, "OnDestroy");
                Behaviours.Remove(b);
            }
            obj.Destroyed = true;
        }

        internal static IEnumerable<T> FindAll<T>() where T : Object =>
            Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).OfType<T>().Where(c => !(c is Behaviour b) || b.enabled);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner, Routine = routine };
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void RunCoroutines()
        {
            foreach (var c in Coroutines.ToArray())
                if (Time.time >= c.ResumeTime) Step(c);
        }

        private static void Step(Coroutine c)
        {
            // A disabled owner ends the coroutine here; Unity stops coroutines when the object is
            // deactivated or destroyed, not when the behaviour is only disabled.
            if (!c.Stopped && c.Owner.isActiveAndEnabled && !c.Owner.Destroyed && c.Routine.MoveNext())
            {
                // Only WaitForSeconds delays; any other yielded value, a nested IEnumerator or
                // Coroutine included, resumes on the next frame, where Unity waits for a nested
                // coroutine to finish.
                c.ResumeTime = c.Routine.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0;
                if (!c.Stopped) return;
            }
            Coroutines.Remove(c);
        }
    }

    public static class Time
    {
        private static float FrameDeltaTime;
        internal static bool InFixedStep;

        /// <summary>
        /// Inside a fixed step this still gives the frame's time; Unity's Time.time returns
        /// Time.fixedTime when read from FixedUpdate.
        /// </summary>
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => InFixedStep ? fixedDeltaTime : FrameDeltaTime;

        internal static void BeginFrame(float delta)
        {
            frameCount++;
            FrameDeltaTime = delta;
            time += delta;
        }

        internal static void Reset()
        {
            time = 0;
            frameCount = 0;
            FrameDeltaTime = 0;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event Action quitting;
        public static event LogCallback logMessageReceivedThreaded;

        private static readonly string StartDirectory = System.IO.Directory.GetCurrentDirectory();

        /// <summary>The game's data folder, inside the directory that the program was started from.</summary>
        public static string dataPath => System.IO.Path.Combine(StartDirectory, "Game_Data");
        public static bool isMobilePlatform => false;

        public static void Quit() => Host.Quit();

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
    }

    public static class Debug
    {
        /// <summary>
        /// Logs reach only the logMessageReceivedThreaded handlers, each with an empty stack trace,
        /// where Unity also writes the player log and supplies a trace.
        /// </summary>
        public static void Log(object message) => Application.RaiseLog(message?.ToString(), "", LogType.Log);
        public static void LogWarning(object message) => Application.RaiseLog(message?.ToString(), "", LogType.Warning);
        public static void LogError(object message) => Application.RaiseLog(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception exception) => Application.RaiseLog($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace, LogType.Exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Resources
    {
        /// <summary>Loads the prefab file Resources/PATH.prefab copied beside the build.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".prefab");
            return System.IO.File.Exists(file) ? Prefab.Load(file) as T : null;
        }
    }
}

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();

        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
    }

    public static class PlayerLoop
    {
        internal static PlayerLoopSystem Current;

        public static PlayerLoopSystem GetDefaultPlayerLoop() => Host.DefaultLoop();
        public static PlayerLoopSystem GetCurrentPlayerLoop() => Current;
        public static void SetPlayerLoop(PlayerLoopSystem loop) => Current = loop;
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct FixedUpdate { public struct ScriptRunBehaviourFixedUpdate { } }
    public struct Update { public struct ScriptRunBehaviourUpdate { } public struct ScriptRunDelayedDynamicFrameRate { } }
    public struct PreLateUpdate { public struct ScriptRunBehaviourLateUpdate { } }
}
