// Stand-in for Unity's Input, KeyCode, Screen, Debug and SceneManager: the keys held come from
// the host, the screen is 1920x1080, Debug.Log writes to the console, and loading a scene only
// fires SceneManager.sceneLoaded (to components not destroyed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Space, Return, Escape, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        // このフレームで押されているキー
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return KeysHeld.Contains(key); }
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[Log] " + message); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName)
        {
            if (sceneLoaded == null) return;
            Scene scene = new Scene { name = sceneName };
            foreach (Action<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                UnityEngine.Object target = handler.Target as UnityEngine.Object;
                if (target == null || !target.flgDestroyed) handler(scene, LoadSceneMode.Single);
            }
        }
    }
}
