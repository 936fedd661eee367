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

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            // The name is built from the index here. Unity reports the scene's own file name.
            pending = new Scene { index = sceneBuildIndex, sceneName = "Scene" + sceneBuildIndex };
        }

        internal static void ProcessPending()
        {
            if (pending == null)
                return;
            Scene s = pending.Value;
            pending = null;
            EngineLoop.UnloadScene();
            active = s;
            Time.LevelLoaded();
            if (sceneLoaded != null)
                sceneLoaded(s, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            active = new Scene { index = 0, sceneName = "Scene0" };
            pending = null;
            sceneLoaded = null;
        }
    }
}
