using System;
using System.IO;
using System.Reflection;
using Example;
using RemoveIntroCinematic;
using RiskOfOptions;
using RoR2;
using Xunit;

namespace Tests
{
    // Each test joins the plug-in as the example does, reads the console, and starts as a new process
    // would. One class, so they run one at a time: they share the console and static state.
    public class PluginTests
    {
        /// <summary>
        /// This matches the path the BaseUnityPlugin stub builds from the GUID, so the tests write
        /// the same file the plug-in reads.
        /// </summary>
        private const string ConfigPath = "BepInEx/config/" + RemoveIntroCinematicPlugin.PluginGUID + ".cfg";

        private readonly StringWriter output = new StringWriter();

        public PluginTests()
        {
            // These private statics outlive one run, so they are reset through reflection;
            // otherwise a test would start from the previous test's state.
            foreach (var flag in new[] { "titleRequested", "introPreloadStarted" })
            {
                typeof(RemoveIntroCinematicPlugin).GetField(flag, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            }
            IntroCutsceneController.shouldSkip = false;
            ModSettingsManager.Pages.Clear();
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.Delete(ConfigPath);
            System.Console.SetOut(output);
        }

        [Fact]
        public void SettingsComeFromTheConfigFileAndOnDestroyRemovesTheHooks()
        {
            // With all three flags false the game's full order must come through, and no line may
            // carry the plug-in's log prefix, which ends in "RemoveIntroCinematic]".
            string own = Run(false, false, false);
            InOrder(own, "Scene loaded: splash", "Music: intro music started", "Scene loaded: intro", "Scene loaded: title");
            Assert.DoesNotContain("RemoveIntroCinematic]", own);

            File.Delete(ConfigPath);
            // With the file deleted, the plug-in runs on its defaults, which the later tests show
            // skip at least the splash and the intro.
            Run();
            output.GetStringBuilder().Clear();
            // Booting again after that run must give the untouched log exactly, which holds only
            // if every hook was taken off when the plug-in was destroyed.
            Program.Boot();
            Assert.Equal(own, output.ToString());
        }

        [Fact]
        public void SkippedSplashPlaysTheIntroOnceItIsPreloaded()
        {
            // Only the splash is skipped here. The intro scene may load only after its preload has
            // been logged, and the splash scene must never load.
            string log = Run(true, false, false);
            InOrder(log, "Skipping splash screen.", "Music: intro music started", "Preloading scene intro", "Scene loaded: intro");
            Assert.DoesNotContain("Scene loaded: splash", log);
        }

        [Fact]
        public void SkippedIntroOpensTheTitleWhenLoadingFinishes()
        {
            string log = Run();
            InOrder(log, "Skipping splash screen.", "Skipping intro cinematic preload.", "Scene loaded: title",
                "Music: intro music started");
            Assert.DoesNotContain("Scene loaded: intro", log);
        }

        [Fact]
        public void IntroMusicIsHeldBackUntilTheTitle()
        {
            // The intro scene still loads in this run, yet the music controller's line for it must
            // not appear.
            string log = Run(false, false, true);
            InOrder(log, "Skipping intro music.", "Scene loaded: title", "Music: intro music started", "Music: scene def title");
            Assert.DoesNotContain("Music: scene intro loaded", log);
            // Splitting on a text that occurs once gives two parts, so the intro music must start
            // exactly once.
            Assert.Equal(2, log.Split("Music: intro music started").Length);
        }

        [Fact]
        public void SettingsMenuGetsThreeCheckboxesOnlyWhenInstalled()
        {
            Run();
            Assert.Empty(ModSettingsManager.Pages);
            InOrder(Run("--riskofoptions"), "Skips the developer logos", "Icon: 256x256",
                "SkipSplashScreen, restart required: True", "SkipIntroCinematic, restart required: True",
                "SkipIntroMusic, restart required: True");
        }

        // The rules the jobs rest on.

        [Fact]
        public void IntroIsAlsoSkippedFromTheSplashAndByTheGamesOwnFlag()
        {
            // With the intro and music flags set, the splash still plays, and the title must
            // follow it with no intro scene in between.
            string log = Run(false, true, true);
            InOrder(log, "Scene loaded: splash", "Splash: developer logos", "Scene loaded: title");
            Assert.DoesNotContain("Scene loaded: intro", log);

            // The game's own skip flag, together with a skipped splash, must also keep the intro
            // scene from loading.
            IntroCutsceneController.shouldSkip = true;
            Assert.DoesNotContain("Scene loaded: intro", Run(true, false, true));
        }

        [Fact]
        public void SceneAddressIsRecognisedLikeItsGuid()
        {
            var plugin = Program.Load(typeof(RemoveIntroCinematicPlugin).Assembly.Location, false);
            Program.Boot();
            output.GetStringBuilder().Clear();
            // Startup has this flag set when it starts the intro preload, so it is set here by
            // hand to recreate that moment.
            RoR2Application.isLoading = true;
            LoadHelper.StartLoadSceneAdditiveAsync("Scenes/intro.unity");
            plugin.OnDestroy();
            // The address form of the intro key must give the same single log line as its GUID.
            Assert.Equal("[Info:RemoveIntroCinematic] Skipping intro cinematic preload.", output.ToString().Trim());
        }

        [Fact]
        public void IconThatIsNotAPngGivesNoIcon()
        {
            // "not an image" is 12 bytes, fewer than the 24 the LoadImage stub needs, so the image
            // is rejected and the page must still be made, with a null Icon.
            File.WriteAllText(Directory.CreateDirectory("not-a-png").FullName + "/icon.png", "not an image");
            Program.Load("not-a-png/RemoveIntroCinematic.dll", true).OnDestroy();
            Assert.Null(ModSettingsManager.Pages[RemoveIntroCinematicPlugin.PluginGUID].Icon);
        }

        private string Run(bool skipSplash, bool skipIntro, bool skipMusic)
        {
            // The file is written in the section-and-key form the ConfigFile stub parses. The
            // bools print as True or False, which Convert.ChangeType reads back.
            File.WriteAllText(ConfigPath, $"[General]\nSkipSplashScreen = {skipSplash}\n" +
                $"SkipIntroCinematic = {skipIntro}\nSkipIntroMusic = {skipMusic}\n");
            return Run();
        }

        private string Run(params string[] args)
        {
            // Cleared first so that the returned text holds only this call's output.
            output.GetStringBuilder().Clear();
            Program.Main(args);
            return output.ToString();
        }

        private static void InOrder(string text, params string[] lines)
        {
            int position = 0;
            foreach (var line in lines)
            {
                // Each search starts where the previous line was found, so the lines must occur in
                // the given order; a missing or earlier line gives -1.
                position = text.IndexOf(line, position, StringComparison.Ordinal);
                Assert.True(position >= 0, $"'{line}' missing or out of order in:\n{text}");
            }
        }
    }
}
