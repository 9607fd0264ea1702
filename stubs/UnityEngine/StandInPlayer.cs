// Part of the Unity engine stand-in: the player loop that the example program and the tests drive in place of the Unity player.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandInPlayer
    {
        private const double MinFrameSeconds = 0.01;
        /// <summary>
        /// Each frame's delta is capped here at a tenth of a second, for scaled and unscaled time
        /// alike; Unity's own cap, Time.maximumDeltaTime, defaults to a third of a second.
        /// </summary>
        private const float MaxFrameDelta = 0.1f;

        private static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
        private static readonly List<MethodInfo> afterSceneLoadMethods = new List<MethodInfo>();
        private static bool running;
        private static bool quitRequested;
        private static double lastFrameTime = -1;

        public static bool IsRunning => running;

        // True while a web request is sent and its answer (or abort) has not reached the player.
        public static bool RequestsInFlight => UnityWebRequest.AnyInFlight;

        // Runs the [RuntimeInitializeOnLoadMethod] methods of the game's assemblies in Unity's
        // order; the AfterSceneLoad ones wait for the start of the first frame.
        public static void Start(params Assembly[] gameAssemblies)
        {
            running = true;
            quitRequested = false;
            lastFrameTime = Time.Now;
            List<KeyValuePair<MethodInfo, RuntimeInitializeLoadType>> methods = new List<KeyValuePair<MethodInfo, RuntimeInitializeLoadType>>();
            foreach (Assembly assembly in gameAssemblies ?? new Assembly[0])
            {
                foreach (Type type in LoadableTypes(assembly))
                {
                    if (type.ContainsGenericParameters)
                    {
                        continue;
                    }
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute != null && method.GetParameters().Length == 0 && !method.ContainsGenericParameters)
                        {
                            methods.Add(new KeyValuePair<MethodInfo, RuntimeInitializeLoadType>(method, attribute.loadType));
                        }
                    }
                }
            }
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration,
                RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen,
                RuntimeInitializeLoadType.BeforeSceneLoad
            };
            foreach (RuntimeInitializeLoadType loadType in order)
            {
                foreach (KeyValuePair<MethodInfo, RuntimeInitializeLoadType> entry in methods)
                {
                    if (entry.Value == loadType)
                    {
                        Lifecycle.Call(null, entry.Key);
                    }
                }
            }
            foreach (KeyValuePair<MethodInfo, RuntimeInitializeLoadType> entry in methods)
            {
                if (entry.Value == RuntimeInitializeLoadType.AfterSceneLoad)
                {
                    afterSceneLoadMethods.Add(entry.Key);
                }
            }
        }

        // A scene of the build: its index is its order of registration, and build (if any)
        // creates its objects when it loads.
        public static void RegisterScene(string name, Action build = null)
        {
            SceneManager.Register(name, build);
        }

        public static void Frame()
        {
            running = true;
            double now = Time.Now;
            if (lastFrameTime < 0)
            {
                lastFrameTime = now - MinFrameSeconds;
            }
            double elapsed = now - lastFrameTime;
            if (elapsed < MinFrameSeconds)
            {
                Thread.Sleep(TimeSpan.FromSeconds(MinFrameSeconds - elapsed));
                now = Time.Now;
                elapsed = now - lastFrameTime;
            }
            lastFrameTime = now;
            Time.Advance((float)Math.Min(elapsed, MaxFrameDelta));

            if (afterSceneLoadMethods.Count > 0)
            {
                MethodInfo[] methods = afterSceneLoadMethods.ToArray();
                afterSceneLoadMethods.Clear();
                foreach (MethodInfo method in methods)
                {
                    Lifecycle.Call(null, method);
                }
            }

            DeliverPosted();
            SceneManager.ProcessPendingLoads();
            Lifecycle.RunPendingStarts();
            Lifecycle.RunUpdate(false);
            CoroutineScheduler.RunFrame();
            Lifecycle.RunUpdate(true);
            CoroutineScheduler.RunEndOfFrame();
            SceneGraph.ProcessDestroyQueue();

            if (quitRequested)
            {
                Quit();
            }
        }

        public static void RunFor(float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Frame();
            }
            while (running && watch.Elapsed.TotalSeconds < seconds);
        }

        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                if (condition())
                {
                    return true;
                }
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds)
                {
                    return false;
                }
                Frame();
            }
        }

        public static void Pause(bool paused)
        {
            Lifecycle.Broadcast("OnApplicationPause", paused);
        }

        public static void Focus(bool focused)
        {
            Lifecycle.Broadcast("OnApplicationFocus", focused);
        }

        public static void Quit()
        {
            quitRequested = false;
            // Unlike Unity, quitting destroys no objects, so OnDisable and OnDestroy come only
            // from Reset; the loop merely stops, and a later Frame sets running again.
            Lifecycle.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            running = false;
        }

        // Back to a fresh player: every object destroyed (OnDisable/OnDestroy), PlayerPrefs
        // cleared in memory and on disk, time, scenes and pending work forgotten.
        public static void Reset()
        {
            UnityWebRequest.AbortAll();
            CoroutineScheduler.StopEverything();
            SceneGraph.DestroyEverything();
            CoroutineScheduler.StopEverything();
            while (mainThreadQueue.TryDequeue(out _))
            {
            }
            afterSceneLoadMethods.Clear();
            SceneManager.ResetAll();
            Resources.ResetAll();
            Caching.ResetAll();
            InputTestHook.Clear();
            PlayerPrefs.ResetAll();
            Time.ResetAll();
            running = false;
            quitRequested = false;
            lastFrameTime = -1;
        }

        // Work finished on another thread (web requests) is handed to the player loop here and
        // runs at the start of the next frame.
        internal static void Post(Action action)
        {
            mainThreadQueue.Enqueue(action);
        }

        internal static void RequestQuit()
        {
            quitRequested = true;
        }

        private static void DeliverPosted()
        {
            int count = mainThreadQueue.Count;
            for (int i = 0; i < count && mainThreadQueue.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                List<Type> types = new List<Type>();
                foreach (Type type in e.Types)
                {
                    if (type != null)
                    {
                        types.Add(type);
                    }
                }
                return types;
            }
        }
    }
}
