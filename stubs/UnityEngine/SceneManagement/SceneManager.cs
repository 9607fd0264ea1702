// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    // Scenes are names registered with StandInPlayer.RegisterScene; a load runs the scene's
    // builder, which creates its objects. Loads happen at the start of the next frame.
    public static class SceneManager
    {
        private sealed class SceneEntry
        {
            public string Name;
            public Action Build;
        }

        private sealed class PendingLoad
        {
            public int BuildIndex;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
            public int FramesWaited;
        }

        private static readonly List<SceneEntry> registered = new List<SceneEntry>();
        private static readonly List<PendingLoad> pending = new List<PendingLoad>();
        private static Scene activeScene;
        private static int lastHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            // Until a scene is loaded, the player is in the first registered scene (whose objects
            // the caller made), or in an unnamed one.
            if (!activeScene.IsValid())
            {
                return registered.Count > 0 ? new Scene(1, registered[0].Name, 0) : new Scene(1, string.Empty, -1);
            }
            return activeScene;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Only a registered name matches here, unlike Unity, which also accepts the scene's
            // path.
            Queue(IndexOf(sceneName, sceneName), mode, null);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Queue(CheckIndex(sceneBuildIndex), mode, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = IndexOf(sceneName, sceneName);
            return index < 0 ? null : Queue(index, mode, new AsyncOperation());
        }

        internal static void Register(string name, Action build)
        {
            foreach (SceneEntry entry in registered)
            {
                if (entry.Name == name)
                {
                    entry.Build = build;
                    return;
                }
            }
            registered.Add(new SceneEntry { Name = name, Build = build });
        }

        // Called once a frame: a plain load happens now; an async one reports 0.9 on its first
        // frame and activates on a later frame once allowSceneActivation is true.
        internal static void ProcessPendingLoads()
        {
            foreach (PendingLoad load in pending.ToArray())
            {
                if (load.Operation == null)
                {
                    pending.Remove(load);
                    Load(load.BuildIndex, load.Mode);
                }
            }
            if (pending.Count == 0)
            {
                return;
            }
            PendingLoad first = pending[0];
            first.FramesWaited++;
            if (first.FramesWaited == 1)
            {
                first.Operation.SetProgress(0.9f);
                return;
            }
            if (first.Operation.allowSceneActivation)
            {
                pending.Remove(first);
                Load(first.BuildIndex, first.Mode);
                first.Operation.SetDone();
            }
        }

        internal static void ResetAll()
        {
            registered.Clear();
            pending.Clear();
            activeScene = default;
            lastHandle = 1;
            sceneLoaded = null;
        }

        private static AsyncOperation Queue(int buildIndex, LoadSceneMode mode, AsyncOperation operation)
        {
            if (buildIndex < 0)
            {
                return null;
            }
            pending.Add(new PendingLoad { BuildIndex = buildIndex, Mode = mode, Operation = operation });
            return operation;
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            SceneEntry entry = registered[buildIndex];
            Scene scene = new Scene(++lastHandle, entry.Name, buildIndex);
            if (mode == LoadSceneMode.Single)
            {
                SceneGraph.DestroySceneObjects();
                activeScene = scene;
            }
            if (entry.Build != null)
            {
                try
                {
                    entry.Build();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            UnityAction<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null)
            {
                return;
            }
            foreach (UnityAction<Scene, LoadSceneMode> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(scene, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static int IndexOf(string sceneName, string shownName)
        {
            for (int i = 0; i < registered.Count; i++)
            {
                if (registered[i].Name == sceneName)
                {
                    return i;
                }
            }
            Debug.LogError(string.Format("Scene '{0}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...", shownName));
            return -1;
        }

        private static int CheckIndex(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= registered.Count)
            {
                Debug.LogError(string.Format("Cannot load scene: Invalid scene with build index {0}: the scene was not registered.", buildIndex));
                return -1;
            }
            return buildIndex;
        }
    }
}
