/*
 * Skips the startup logos, the intro cutscene and the intro music by hooking the game's
 * scene-loading, splash and music methods; the hooks are added in Awake and removed in OnDestroy.
 * A load request counts as the splash or the intro when its key equals a known asset key, or when
 * it resolves through Addressables to a scene file of that name; resolutions are cached per key. A
 * skipped splash either sends the game to the title scene once loading finishes, or waits for the
 * intro preload and plays the intro itself. The static flags titleRequested, introPreloadStarted
 * and musicStartPending tie the hooks together. While musicStartPending is set, intro music is
 * held back until a scene other than splash, intro or loadingbasic becomes current, and then it
 * starts once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace RemoveIntroCinematic
{
    /// <summary>
    /// As a soft dependency, RiskOfOptions is not required for this plugin to load, but if it is
    /// installed BepInEx loads it first.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(RiskOfOptionsCompat.PluginGUID, BepInDependency.DependencyFlags.SoftDependency)]
    public class RemoveIntroCinematicPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// This id appears in the BepInPlugin attribute and labels every settings entry registered
        /// with RiskOfOptions.
        /// </summary>
        public const string PluginGUID = "com.elevated.RemoveIntroCinematic";
        public const string PluginName = "RemoveIntroCinematic";
        public const string PluginVersion = "1.1.0";

        // Addressable keys for Intro Cinematic/Splash Screens (assets are referenced by GUID).
        private const string SplashSceneGuid = "fe13e00695117284fb0d1b25422a0529";
        private const string IntroSceneGuid = "330d792ae1727574e969e68ce8e966d2";
        /// <summary>
        /// IsScene falls back to these names when a key is not the exact asset key.
        /// </summary>
        private const string SplashSceneName = "splash";
        private const string IntroSceneName = "intro";
        /// <summary>
        /// This name is used only by IsBootScene, so a loading scene never releases held-back
        /// music.
        /// </summary>
        private const string LoadingSceneName = "loadingbasic";

        /// <summary>
        /// This is static so that the static hook methods can log.
        /// </summary>
        internal static ManualLogSource Log;

        private static ConfigEntry<bool> skipSplash;
        private static ConfigEntry<bool> skipIntro;
        private static ConfigEntry<bool> skipIntroMusic;

        /// <summary>
        /// This is null when the private field cannot be found, and MarkSplashSeen then does
        /// nothing.
        /// </summary>
        private static FieldInfo haveLoadedSplashField;

        /// <summary>
        /// This guard makes the title switch happen at most once, even if both SkipSplash and the
        /// Finish hook ask for it.
        /// </summary>
        private static bool titleRequested;

        // the intro scene preload can already be in flight when we notice the logos were skipped.
        private static bool introPreloadStarted;

        /// <summary>
        /// While this is true, intro music is suppressed. It starts from the config, and
        /// StartIntroMusicNow also sets it when no MusicController exists yet, which defers the
        /// music.
        /// </summary>
        private static bool musicStartPending;

        /// <summary>
        /// The game's own skip flag also counts, so the intro is skipped if either one is set.
        /// </summary>
        private static bool ShouldSkipIntro => skipIntro.Value || IntroCutsceneController.shouldSkip;

        public void Awake()
        {
            Log = Logger;

            skipSplash = Config.Bind("General", "SkipSplashScreen", true,
                "Skip the developer logo splash screens shown at startup.");
            skipIntro = Config.Bind("General", "SkipIntroCinematic", true,
                "Skip the intro cutscene and go straight to the main menu once loading is done.");
            skipIntroMusic = Config.Bind("General", "SkipIntroMusic", true,
                "Don't play the intro music during startup. Music starts normally once the main menu is reached.");

            // The compat class is touched only when RiskOfOptions is loaded, so its types are
            // never resolved without it.
            if (Chainloader.PluginInfos.ContainsKey(RiskOfOptionsCompat.PluginGUID))
            {
                RiskOfOptionsCompat.Init(Path.GetDirectoryName(Info.Location), skipSplash, skipIntro, skipIntroMusic);
            }

            // As the warning below says, screen fades depend on this private static flag.
            // MarkSplashSeen sets it by reflection whenever the splash is bypassed.
            haveLoadedSplashField = typeof(FadeToBlackManager).GetField("haveLoadedSplash",
                BindingFlags.Static | BindingFlags.NonPublic);
            if (haveLoadedSplashField == null)
            {
                Log.LogWarning("FadeToBlackManager.haveLoadedSplash not found; screen fades may not work if the splash is skipped.");
            }

            // This is read once here, so changing the setting later has no effect until the next
            // start.
            musicStartPending = skipIntroMusic.Value;

            On.LoadHelper.LoadSceneAdditivelyAsync += LoadHelper_LoadSceneAdditivelyAsync;
            On.LoadHelper.StartLoadSceneAdditiveAsync += LoadHelper_StartLoadSceneAdditiveAsync;
            On.RoR2.SplashScreenController.Finish += SplashScreenController_Finish;
            On.RoR2.MusicController.StartIntroMusic += MusicController_StartIntroMusic;
            On.RoR2.MusicController.SceneManager_OnLoadNextScene += MusicController_SceneManager_OnLoadNextScene;
            On.RoR2.MusicController.SceneCatalog_OnSceneDefChanged += MusicController_SceneCatalog_OnSceneDefChanged;
        }

        public void OnDestroy()
        {
            // These remove exactly the six hooks added in Awake.
            On.LoadHelper.LoadSceneAdditivelyAsync -= LoadHelper_LoadSceneAdditivelyAsync;
            On.LoadHelper.StartLoadSceneAdditiveAsync -= LoadHelper_StartLoadSceneAdditiveAsync;
            On.RoR2.SplashScreenController.Finish -= SplashScreenController_Finish;
            On.RoR2.MusicController.StartIntroMusic -= MusicController_StartIntroMusic;
            On.RoR2.MusicController.SceneManager_OnLoadNextScene -= MusicController_SceneManager_OnLoadNextScene;
            On.RoR2.MusicController.SceneCatalog_OnSceneDefChanged -= MusicController_SceneCatalog_OnSceneDefChanged;
        }

        private static IEnumerator LoadHelper_LoadSceneAdditivelyAsync(
            On.LoadHelper.orig_LoadSceneAdditivelyAsync orig, string sceneKey)
        {
            // Outside the loading phase, the splash loads normally even with the setting on.
            if (skipSplash.Value && RoR2Application.isLoading && IsScene(sceneKey, SplashSceneGuid, SplashSceneName))
            {
                // SkipSplash takes the place of the splash coroutine, so the splash scene is never
                // loaded.
                return SkipSplash();
            }

            return orig(sceneKey);
        }

        private static AsyncOperationHandle LoadHelper_StartLoadSceneAdditiveAsync(
            On.LoadHelper.orig_StartLoadSceneAdditiveAsync orig, string sceneKey)
        {
            // A matching intro load that is not blocked sets introPreloadStarted, which releases
            // the wait in PlayIntroAfterPreload.
            if (IsScene(sceneKey, IntroSceneGuid, IntroSceneName))
            {
                if (ShouldSkipIntro && RoR2Application.isLoading)
                {
                    Log.LogInfo("Skipping intro cinematic preload.");
                    // Returning a default handle means no load operation starts for the intro.
                    return default;
                }
                introPreloadStarted = true;
            }

            return orig(sceneKey);
        }

        private static void SplashScreenController_Finish(
            On.RoR2.SplashScreenController.orig_Finish orig, SplashScreenController self)
        {
            // This covers a splash that really played because SkipSplash was off: instead of
            // handing on to the intro, the game heads to the title.
            if (ShouldSkipIntro)
            {
                RequestTitle();
                return;
            }

            orig(self);
        }

        private static IEnumerator SkipSplash()
        {
            Log.LogInfo("Skipping splash screen.");

            // When music is not suppressed, it is started right away. If there is no
            // MusicController yet, the call sets musicStartPending instead, and the music waits
            // for the first non-boot scene.
            if (!musicStartPending)
            {
                StartIntroMusicNow();
            }

            if (ShouldSkipIntro)
            {
                RequestTitle();
                yield break;
            }

            // Running this on the application object lets the returned enumerator finish at once,
            // so the caller waiting on the splash is not held up by the intro.
            RoR2Application.instance.StartCoroutine(PlayIntroAfterPreload());
        }

        private static IEnumerator PlayIntroAfterPreload()
        {
            // This checks once per frame and stops as soon as the intro preload has begun or all
            // loading has finished, whichever comes first.
            while (!introPreloadStarted && !RoR2Application.loadFinished)
            {
                yield return null;
            }

            MarkSplashSeen();
            yield return LoadHelper.LoadSceneAdditivelyAsync(IntroSceneGuid);
        }

        private static void RequestTitle()
        {
            // Later calls return here, so the onLoad handler is never added twice.
            if (titleRequested)
            {
                return;
            }
            titleRequested = true;

            if (RoR2Application.loadFinished)
            {
                GoToTitle();
                return;
            }

            Log.LogInfo("Intro skipped; going to the main menu when loading finishes.");
            // The handler stays subscribed; titleRequested keeps it from being added again.
            RoR2Application.onLoad += GoToTitle;
        }

        private static void GoToTitle()
        {
            // A failure is logged instead of being thrown into the onLoad invocation.
            try
            {
                MarkSplashSeen();
                RoR2.Console.instance.SubmitCmd(null, "set_scene title", false);
            }
            catch (Exception ex)
            {
                Log.LogError("Failed to open the main menu: " + ex);
            }
        }

        /// <summary>
        /// Keys that fail to resolve are cached as null, so a failed lookup is not repeated.
        /// </summary>
        private static readonly Dictionary<string, string> sceneNameByKey = new Dictionary<string, string>();

        private static void MarkSplashSeen()
        {
            // Null is passed as the target because the field is static.
            haveLoadedSplashField?.SetValue(null, true);
        }

        private static bool IsScene(string key, string guid, string sceneName)
        {
            if (key == guid)
            {
                return true;
            }

            // For example, a location whose InternalId ends in "/intro.unity" gives "intro", which
            // matches the intro name.
            return string.Equals(ResolveSceneName(key), sceneName, StringComparison.OrdinalIgnoreCase);
        }

        private static string ResolveSceneName(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                // Null or empty keys return here before the cache, since a Dictionary cannot take
                // a null key.
                return null;
            }

            if (sceneNameByKey.TryGetValue(key, out var cached))
            {
                return cached;
            }

            string resolved = null;
            try
            {
                foreach (var locator in Addressables.ResourceLocators)
                {
                    // The first locator that finds the key wins, and only its first location is
                    // used.
                    if (locator.Locate(key, null, out IList<IResourceLocation> locations) && locations.Count > 0)
                    {
                        resolved = Path.GetFileNameWithoutExtension(locations[0].InternalId);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogDebug($"Could not resolve addressable key {key}: {ex.Message}");
            }

            // A failed resolution is cached as null, so the exception path runs at most once per
            // key.
            sceneNameByKey[key] = resolved;
            return resolved;
        }

        private static void StartIntroMusicNow()
        {
            var music = MusicController.Instance;
            // Unity's bool conversion is false for both a missing and a destroyed controller.
            if (music)
            {
                // This goes through the StartIntroMusic hook; SkipSplash calls this only when
                // musicStartPending is false, so the original method runs.
                music.StartIntroMusic();
            }
            else
            {
                musicStartPending = true;
            }
        }

        private static void MusicController_StartIntroMusic(
            On.RoR2.MusicController.orig_StartIntroMusic orig, MusicController self)
        {
            if (musicStartPending)
            {
                Log.LogInfo("Skipping intro music.");
                return;
            }

            orig(self);
        }

        private static void MusicController_SceneManager_OnLoadNextScene(
            On.RoR2.MusicController.orig_SceneManager_OnLoadNextScene orig,
            MusicController self, Scene scene, LoadSceneMode mode)
        {
            // While music is held back, the intro scene's load event is not passed on, so it
            // cannot start the music.
            if (musicStartPending && scene.name == IntroSceneName)
            {
                return;
            }

            orig(self, scene, mode);
        }

        private static void MusicController_SceneCatalog_OnSceneDefChanged(
            On.RoR2.MusicController.orig_SceneCatalog_OnSceneDefChanged orig,
            MusicController self, SceneDef sceneDef)
        {
            if (musicStartPending && sceneDef && !IsBootScene(sceneDef.baseSceneName))
            {
                // The flag must be cleared before the call below; otherwise the StartIntroMusic
                // hook would swallow it.
                musicStartPending = false;
                Log.LogInfo($"Starting music system in scene '{sceneDef.baseSceneName}'.");

                try
                {
                    self.StartIntroMusic();
                }
                catch (Exception ex)
                {
                    Log.LogError("Failed to start the music system: " + ex);
                }
            }

            // The original still runs in every case, after music has started if it was pending.
            orig(self, sceneDef);
        }

        private static bool IsBootScene(string sceneName)
        {
            return sceneName == SplashSceneName || sceneName == IntroSceneName || sceneName == LoadingSceneName;
        }
    }

    /// <summary>
    /// This registers a description, an optional icon and one checkbox per config entry with
    /// RiskOfOptions.
    /// </summary>
    internal static class RiskOfOptionsCompat
    {
        /// <summary>
        /// The plugin's dependency attribute and the presence check in Awake both use this id.
        /// </summary>
        internal const string PluginGUID = "com.rune580.riskofoptions";

        // Only jitted when RiskOfOptions is installed, so the mod still loads without it.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        internal static void Init(string pluginDirectory, params ConfigEntry<bool>[] entries)
        {
            RiskOfOptions.ModSettingsManager.SetModDescription(
                "Skips the developer logos, the intro cinematic and the intro music on startup. Changes take effect the next time the game starts.",
                RemoveIntroCinematicPlugin.PluginGUID, "Remove Intro Cinematic");

            // If the file is missing or fails to decode, LoadIcon returns null and no icon is set.
            var icon = LoadIcon(Path.Combine(pluginDirectory, "icon.png"));
            if (icon)
            {
                RiskOfOptions.ModSettingsManager.SetModIcon(icon,
                    RemoveIntroCinematicPlugin.PluginGUID, "Remove Intro Cinematic");
            }

            foreach (var entry in entries)
            {
                // Each checkbox is marked restart-required because these settings act only during
                // startup and musicStartPending is read once in Awake.
                var option = new RiskOfOptions.Options.CheckBoxOption(entry,
                    new RiskOfOptions.OptionConfigs.CheckBoxConfig { restartRequired = true });
                RiskOfOptions.ModSettingsManager.AddOption(option,
                    RemoveIntroCinematicPlugin.PluginGUID, "Remove Intro Cinematic");
            }
        }

        private static Sprite LoadIcon(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            // LoadImage resizes the texture to the image's own size, so the initial 2x2 size does
            // not matter.
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(path)))
            {
                return null;
            }

            // The sprite covers the whole texture, with a centred pivot.
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
