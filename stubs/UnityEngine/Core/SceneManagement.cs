// Stand-in for Unity's engine: scenes (no scene assets: loading a name makes an empty scene). Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
        public bool isLoaded { get { return Data != null && Data.isLoaded; } }

        public bool IsValid()
        {
            return Data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return GameObject.s_All.Where(go => !go.m_Destroyed && go.m_SceneHandle == h && go.transform.parent == null).ToArray();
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
            public bool isLoaded;
        }

        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static SceneData s_Active;
        static SceneData s_DontDestroy;
        static int s_NextHandle;

        static SceneManager()
        {
            ResetScenes();
        }

        // Back to a single empty active scene "Main".
        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_DontDestroy = new SceneData { handle = ++s_NextHandle, name = "DontDestroyOnLoad", isLoaded = true };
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
            var data = new SceneData { handle = ++s_NextHandle, name = name, isLoaded = true };
            s_Scenes.Add(data);
            return data;
        }

        public static Scene GetSceneByName(string name)
        {
            // A bare name matches, and so does a path, but only one under Assets/Scenes/, while
            // Unity also accepts the scene's build path in any other folder.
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
            s_Active = d;
            return true;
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
            }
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
        }

        /// <summary>
        /// This stub loads at once and makes an empty scene for any name, unlike Unity, which
        /// finishes the load in the next frame and needs the scene in the build.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { DoLoad(sceneName, mode); }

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
    }
}
