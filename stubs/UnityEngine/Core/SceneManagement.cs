// Stand-in for Unity's engine: scenes (no scene assets: loading a name makes an empty scene). Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        SceneManager.SceneData Data { get { return SceneManager.Get(m_Handle); } }

        public int handle { get { return m_Handle; } }
        public string name { get { return Data?.name; } }
        public string path { get { return Data == null ? "" : "Assets/Scenes/" + Data.name + ".unity"; } }
        public int buildIndex { get { return Data?.buildIndex ?? -1; } }
        public bool isLoaded { get { return Data != null && Data.isLoaded; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid()
        {
            return Data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return GameObject.s_All.Where(go => !go.m_Destroyed && go.m_SceneHandle == h && go.transform.parent == null).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int handle;
            public string name;
            public int buildIndex;
            public bool isLoaded;
        }

        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static readonly List<string> s_BuildNames = new List<string> { "Main" };
        static SceneData s_Active;
        static SceneData s_DontDestroy;
        static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            ResetScenes();
        }

        // Back to a single empty active scene "Main" (build index 0).
        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_DontDestroy = new SceneData { handle = ++s_NextHandle, name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            s_Active = NewScene("Main");
        }

        internal static int ActiveHandle { get { return s_Active.handle; } }
        internal static int DontDestroyHandle { get { return s_DontDestroy.handle; } }

        internal static SceneData Get(int handle)
        {
            return handle == s_DontDestroy.handle ? s_DontDestroy : s_Scenes.Find(s => s.handle == handle);
        }

        static SceneData NewScene(string name)
        {
            name = Path.GetFileNameWithoutExtension(name);
            if (!s_BuildNames.Contains(name))
            {
                s_BuildNames.Add(name);
            }
            var data = new SceneData { handle = ++s_NextHandle, name = name, buildIndex = s_BuildNames.IndexOf(name), isLoaded = true };
            s_Scenes.Add(data);
            return data;
        }

        public static int sceneCount { get { return s_Scenes.Count; } }
        public static int loadedSceneCount { get { return s_Scenes.Count; } }
        public static int sceneCountInBuildSettings { get { return s_BuildNames.Count; } }

        public static Scene GetActiveScene() { return new Scene(s_Active.handle); }
        public static Scene GetSceneAt(int index) { return new Scene(s_Scenes[index].handle); }

        public static Scene GetSceneByName(string name)
        {
            SceneData d = s_Scenes.Find(s => s.name == name || "Assets/Scenes/" + s.name + ".unity" == name);
            return new Scene(d?.handle ?? 0);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = s_Scenes.Find(s => s.handle == scene.handle);
            if (d == null)
            {
                Debug.LogError("SceneManager.SetActiveScene failed; the scene is not loaded and therefore cannot be set active.");
                return false;
            }
            Scene previous = GetActiveScene();
            s_Active = d;
            if (previous != scene)
            {
                activeSceneChanged?.Invoke(previous, scene);
            }
            return true;
        }

        public static Scene CreateScene(string sceneName)
        {
            if (s_Scenes.Any(s => s.name == sceneName))
            {
                throw new ArgumentException("A scene named '" + sceneName + "' is already loaded.");
            }
            return new Scene(NewScene(sceneName).handle);
        }

        static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= s_BuildNames.Count)
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return s_BuildNames[buildIndex];
        }

        static void DoLoad(string sceneName, LoadSceneMode mode)
        {
            SceneData[] old = s_Scenes.ToArray();
            SceneData data = NewScene(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                SetActiveScene(new Scene(data.handle));
                foreach (SceneData s in old)
                {
                    Unload(s);
                }
                FrameLoop.s_LevelLoadTime = FrameLoop.s_Time;
            }
            sceneLoaded?.Invoke(new Scene(data.handle), mode);
        }

        static void Unload(SceneData d)
        {
            var scene = new Scene(d.handle);
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                Object.DestroyNow(go);
            }
            s_Scenes.Remove(d);
            d.isLoaded = false;
            if (s_Active == d)
            {
                s_Active = s_Scenes[0];
            }
            sceneUnloaded?.Invoke(scene);
        }

        public static void LoadScene(string sceneName) { DoLoad(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { DoLoad(sceneName, mode); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            string n = NameOf(sceneBuildIndex);
            if (n != null)
            {
                DoLoad(n, mode);
            }
        }

        // Completes on the next frame (or later while allowSceneActivation is false, progress then stays at 0.9).
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Action tick = null;
            tick = () =>
            {
                if (!op.allowSceneActivation)
                {
                    op.SetProgress(0.9f);
                    FrameLoop.Post(tick);
                    return;
                }
                DoLoad(sceneName, mode);
                op.Complete();
            };
            FrameLoop.Post(tick);
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            string n = NameOf(sceneBuildIndex);
            return n == null ? null : LoadSceneAsync(n, mode);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = s_Scenes.Find(s => s.handle == scene.handle);
            if (d == null)
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            if (s_Scenes.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + d.name + " is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            FrameLoop.Post(() =>
            {
                if (s_Scenes.Contains(d) && s_Scenes.Count > 1)
                {
                    Unload(d);
                }
                op.Complete();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            SceneData d = s_Scenes.Find(s => s.buildIndex == sceneBuildIndex);
            return UnloadSceneAsync(new Scene(d?.handle ?? 0));
        }
    }
}
