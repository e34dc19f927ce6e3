// Plain stand-in for the game: its startup (splash, intro preload, intro cutscene, main menu), music
// controller and console, only as far as the plug-in needs them.
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;

public static class LoadHelper
{
    public static IEnumerator LoadSceneAdditivelyAsync(string sceneKey) =>
        On.LoadHelper.Call_LoadSceneAdditivelyAsync(LoadSceneAdditively, sceneKey);

    /// <summary>
    /// Nothing is preloaded here: a line is logged and a default handle comes back, which
    /// Addressables treats as not valid. The game starts a real scene load instead.
    /// </summary>
    public static AsyncOperationHandle StartLoadSceneAdditiveAsync(string sceneKey) =>
        On.LoadHelper.Call_StartLoadSceneAdditiveAsync(key => { Debug.Log("Preloading scene " + SceneLocator.SceneByKey[key]); return default; }, sceneKey);

    private static IEnumerator LoadSceneAdditively(string sceneKey)
    {
        LoadScene(SceneLocator.SceneByKey[sceneKey], LoadSceneMode.Additive);
        yield break;
    }

    internal static void LoadScene(string name, LoadSceneMode mode)
    {
        Debug.Log("Scene loaded: " + name);
        SceneManager.OnSceneLoaded(name, mode);
        SceneCatalog.OnSceneDefChanged(new SceneDef { baseSceneName = name });
        if (name == "splash")
        {
            RoR2Application.instance.StartCoroutine(new SplashScreenController().ShowLogos());
        }
        else if (name == "intro")
        {
            RoR2Application.instance.StartCoroutine(IntroCutsceneController.Play());
        }
    }
}

namespace RoR2
{
    public class RoR2Application : MonoBehaviour
    {
        internal const string SplashSceneGuid = "fe13e00695117284fb0d1b25422a0529";
        internal const string IntroSceneGuid = "330d792ae1727574e969e68ce8e966d2";

        public static RoR2Application instance;
        public static bool isLoading;
        public static bool loadFinished;
        public static event Action onLoad;

        // What lives as long as the game is made once; a later boot (as in the tests) loads anew.
        public static void Boot()
        {
            if (!instance)
            {
                // Made with new in this stub; Unity creates behaviours only through AddComponent,
                // and one made with new has no game object.
                instance = new RoR2Application();
                new MusicController();
                Console.instance = new Console();
                Addressables.ResourceLocators.Add(new SceneLocator());
            }
            loadFinished = false;
            onLoad = null;
            instance.StartCoroutine(Startup());
        }

        private static IEnumerator Startup()
        {
            isLoading = true;
            yield return LoadHelper.LoadSceneAdditivelyAsync(SplashSceneGuid);
            yield return Frames(5);
            LoadHelper.StartLoadSceneAdditiveAsync(IntroSceneGuid);
            yield return Frames(5);
            isLoading = false;
            loadFinished = true;
            onLoad?.Invoke();
        }

        internal static IEnumerator Frames(int count)
        {
            for (int frame = 0; frame < count; frame++)
            {
                yield return null;
            }
        }
    }

    public class FadeToBlackManager : MonoBehaviour
    {
        // Read by the plug-in through reflection.
#pragma warning disable CS0414
        private static bool haveLoadedSplash;
#pragma warning restore CS0414

        internal static void OnSplashLoaded() => haveLoadedSplash = true;
    }

    public class SplashScreenController : MonoBehaviour
    {
        internal IEnumerator ShowLogos()
        {
            FadeToBlackManager.OnSplashLoaded();
            MusicController.Instance.StartIntroMusic();
            Debug.Log("Splash: developer logos");
            yield return RoR2Application.Frames(3);
            Finish();
        }

        public void Finish() => On.RoR2.SplashScreenController.Call_Finish(self =>
            RoR2Application.instance.StartCoroutine(LoadHelper.LoadSceneAdditivelyAsync(RoR2Application.IntroSceneGuid)), this);
    }

    public class IntroCutsceneController : MonoBehaviour
    {
        public static bool shouldSkip;

        internal static IEnumerator Play()
        {
            Debug.Log("Intro: cutscene playing");
            yield return RoR2Application.Frames(3);
            while (!RoR2Application.loadFinished)
            {
                yield return null;
            }
            Console.instance.SubmitCmd(null, "set_scene title", false);
        }
    }

    public class MusicController : MonoBehaviour
    {
        public static MusicController Instance { get; private set; }

        public MusicController()
        {
            Instance = this;
            SceneManager.sceneLoaded += SceneManager_OnLoadNextScene;
            SceneCatalog.onMostRecentSceneDefChanged += SceneCatalog_OnSceneDefChanged;
        }

        public void StartIntroMusic() => On.RoR2.MusicController.Call_StartIntroMusic(
            self => Debug.Log("Music: intro music started"), this);

        private void SceneManager_OnLoadNextScene(Scene scene, LoadSceneMode mode) =>
            On.RoR2.MusicController.Call_SceneManager_OnLoadNextScene(
                (self, loaded, loadMode) => Debug.Log($"Music: scene {loaded.name} loaded"), this, scene, mode);

        private void SceneCatalog_OnSceneDefChanged(SceneDef sceneDef) =>
            On.RoR2.MusicController.Call_SceneCatalog_OnSceneDefChanged(
                (self, changed) => Debug.Log($"Music: scene def {changed.baseSceneName}"), this, sceneDef);
    }

    public static class SceneCatalog
    {
        public static event Action<SceneDef> onMostRecentSceneDefChanged;

        internal static void OnSceneDefChanged(SceneDef sceneDef) => onMostRecentSceneDefChanged?.Invoke(sceneDef);
    }

    /// <summary>
    /// A plain object made with new in this stub, where in the game it is a ScriptableObject asset.
    /// </summary>
    public class SceneDef : UnityEngine.Object
    {
        public string baseSceneName;
    }

    public class Console : MonoBehaviour
    {
        public static Console instance;

        public void SubmitCmd(object sender, string cmd, bool recordSubmit)
        {
            var args = cmd.Split(' ');
            // Only set_scene is understood and any other command is dropped, unlike the game's
            // console, which runs many commands.
            if (args[0] == "set_scene")
            {
                LoadHelper.LoadScene(args[1], LoadSceneMode.Single);
            }
        }
    }

    // The game's catalog: the splash and intro scenes by GUID and by address.
    internal class SceneLocator : IResourceLocator
    {
        internal static readonly Dictionary<string, string> SceneByKey = new Dictionary<string, string>
        {
            { RoR2Application.SplashSceneGuid, "splash" }, { "Scenes/splash.unity", "splash" },
            { RoR2Application.IntroSceneGuid, "intro" }, { "Scenes/intro.unity", "intro" },
        };

        public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
        {
            locations = key is string address && SceneByKey.TryGetValue(address, out var scene)
                ? new IResourceLocation[] { new SceneLocation { InternalId = $"Assets/Scenes/{scene}.unity" } }
                : null;
            return locations != null;
        }

        private class SceneLocation : IResourceLocation
        {
            public string InternalId { get; set; }
        }
    }
}
