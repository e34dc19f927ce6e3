// Plain stand-in for the generated hook assembly (MMHOOK): delegates and an event for each hooked
// method. The stand-in game runs its own body through Call_, as orig when a hook is set.
using System.Collections;
using RoR2;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using GameMusicController = RoR2.MusicController;
using GameSplashScreenController = RoR2.SplashScreenController;

namespace On
{
    public static class LoadHelper
    {
        public delegate IEnumerator orig_LoadSceneAdditivelyAsync(string sceneKey);
        public delegate IEnumerator hook_LoadSceneAdditivelyAsync(orig_LoadSceneAdditivelyAsync orig, string sceneKey);
        public static event hook_LoadSceneAdditivelyAsync LoadSceneAdditivelyAsync;

        /// <summary>
        /// With two hooks added, this stub calls each one with the same orig and returns the last
        /// result, unlike MonoMod, where hooks are chained so that one hook's orig leads into the
        /// next.
        /// </summary>
        internal static IEnumerator Call_LoadSceneAdditivelyAsync(orig_LoadSceneAdditivelyAsync orig, string sceneKey) =>
            (LoadSceneAdditivelyAsync ?? ((o, k) => o(k)))(orig, sceneKey);

        public delegate AsyncOperationHandle orig_StartLoadSceneAdditiveAsync(string sceneKey);
        public delegate AsyncOperationHandle hook_StartLoadSceneAdditiveAsync(orig_StartLoadSceneAdditiveAsync orig, string sceneKey);
        public static event hook_StartLoadSceneAdditiveAsync StartLoadSceneAdditiveAsync;

        internal static AsyncOperationHandle Call_StartLoadSceneAdditiveAsync(orig_StartLoadSceneAdditiveAsync orig, string sceneKey) =>
            (StartLoadSceneAdditiveAsync ?? ((o, k) => o(k)))(orig, sceneKey);
    }
}

namespace On.RoR2
{
    public static class SplashScreenController
    {
        public delegate void orig_Finish(GameSplashScreenController self);
        public delegate void hook_Finish(orig_Finish orig, GameSplashScreenController self);
        public static event hook_Finish Finish;

        internal static void Call_Finish(orig_Finish orig, GameSplashScreenController self) =>
            (Finish ?? ((o, s) => o(s)))(orig, self);
    }

    public static class MusicController
    {
        public delegate void orig_StartIntroMusic(GameMusicController self);
        public delegate void hook_StartIntroMusic(orig_StartIntroMusic orig, GameMusicController self);
        public static event hook_StartIntroMusic StartIntroMusic;

        internal static void Call_StartIntroMusic(orig_StartIntroMusic orig, GameMusicController self) =>
            (StartIntroMusic ?? ((o, s) => o(s)))(orig, self);

        public delegate void orig_SceneManager_OnLoadNextScene(GameMusicController self, Scene scene, LoadSceneMode mode);
        public delegate void hook_SceneManager_OnLoadNextScene(orig_SceneManager_OnLoadNextScene orig,
            GameMusicController self, Scene scene, LoadSceneMode mode);
        public static event hook_SceneManager_OnLoadNextScene SceneManager_OnLoadNextScene;

        internal static void Call_SceneManager_OnLoadNextScene(orig_SceneManager_OnLoadNextScene orig,
            GameMusicController self, Scene scene, LoadSceneMode mode) =>
            (SceneManager_OnLoadNextScene ?? ((o, s, sc, m) => o(s, sc, m)))(orig, self, scene, mode);

        public delegate void orig_SceneCatalog_OnSceneDefChanged(GameMusicController self, SceneDef sceneDef);
        public delegate void hook_SceneCatalog_OnSceneDefChanged(orig_SceneCatalog_OnSceneDefChanged orig,
            GameMusicController self, SceneDef sceneDef);
        public static event hook_SceneCatalog_OnSceneDefChanged SceneCatalog_OnSceneDefChanged;

        internal static void Call_SceneCatalog_OnSceneDefChanged(orig_SceneCatalog_OnSceneDefChanged orig,
            GameMusicController self, SceneDef sceneDef) =>
            (SceneCatalog_OnSceneDefChanged ?? ((o, s, d) => o(s, d)))(orig, self, sceneDef);
    }
}
