// Stand-in for UnityEngine.SceneManagement: scene index/name and the scene-loaded event (no scene content).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int index;
        internal string sceneName;

        public int buildIndex
        {
            get { return index; }
        }

        public string name
        {
            get { return sceneName; }
        }

        public bool isLoaded
        {
            get { return true; }
        }

        public bool IsValid()
        {
            return index >= 0;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.index == b.index;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.index != b.index;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.index == index;
        }

        public override int GetHashCode()
        {
            return index;
        }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { index = 0, sceneName = "Scene0" };
        static Scene? pending;
        static LoadSceneMode pendingMode;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            pending = new Scene { index = sceneBuildIndex, sceneName = "Scene" + sceneBuildIndex };
            pendingMode = mode;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            pending = new Scene { index = NameToIndex(sceneName), sceneName = sceneName };
            pendingMode = mode;
        }

        static int NameToIndex(string sceneName)
        {
            int i;
            return sceneName.StartsWith("Scene") && int.TryParse(sceneName.Substring(5), out i) ? i : Math.Abs(sceneName.GetHashCode() % 1000) + 1000;
        }

        internal static void ProcessPending()
        {
            if (pending == null)
                return;
            Scene s = pending.Value;
            pending = null;
            if (pendingMode == LoadSceneMode.Single)
            {
                EngineLoop.UnloadScene();
                active = s;
                Time.LevelLoaded();
            }
            if (sceneLoaded != null)
                sceneLoaded(s, pendingMode);
        }

        internal static void Reset()
        {
            active = new Scene { index = 0, sceneName = "Scene0" };
            pending = null;
            sceneLoaded = null;
        }
    }
}
