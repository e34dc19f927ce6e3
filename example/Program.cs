/*
 * Mimics the mod loader and the game for one run: Load registers the plug-in in the loader's list
 * and calls its Awake, Boot runs the game's frames until startup ends, then the settings page is
 * printed and OnDestroy is called. Awake therefore runs before any startup frame, and the
 * --riskofoptions flag decides whether that mod is listed when it does.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RemoveIntroCinematic;
using RiskOfOptions;
using UnityEngine;

namespace Example
{
    // Plays the host's part: loads the plug-in as the mod loader does, then boots the stand-in game.
    public static class Program
    {
        public static void Main(string[] args)
        {
            var plugin = Load(typeof(RemoveIntroCinematicPlugin).Assembly.Location, args.Contains("--riskofoptions"));
            Boot();
            ShowSettingsPage();
            plugin.OnDestroy();
        }

        // The loader lists every plug-in it found before it creates any.
        public static RemoveIntroCinematicPlugin Load(string location, bool withRiskOfOptions)
        {
            // Clearing first keeps entries from an earlier Load out of this run.
            Chainloader.PluginInfos.Clear();
            if (withRiskOfOptions)
            {
                // This entry is registered before the plug-in is created, so Awake already sees
                // it.
                Chainloader.PluginInfos["com.rune580.riskofoptions"] = new PluginInfo();
            }
            Chainloader.PluginInfos[RemoveIntroCinematicPlugin.PluginGUID] = new PluginInfo { Location = location };

            var plugin = new RemoveIntroCinematicPlugin();
            // Awake is called by hand, as the loader would after creating the plug-in.
            plugin.Awake();
            return plugin;
        }

        // Runs frames until the game's startup is over.
        public static void Boot()
        {
            RoR2.RoR2Application.Boot();
            // RunFrame steps each coroutine once and returns false when none is left, so the empty
            // body just keeps advancing frames.
            while (MonoBehaviour.RunFrame())
            {
            }
        }

        private static void ShowSettingsPage()
        {
            // With no page under the plug-in's GUID, nothing is printed.
            if (!ModSettingsManager.Pages.TryGetValue(RemoveIntroCinematicPlugin.PluginGUID, out var page))
            {
                return;
            }
            Console.WriteLine("Settings page: " + page.Description);
            // The test on Icon uses Object's implicit bool conversion, which is false only for
            // null.
            Console.WriteLine(page.Icon ? $"Icon: {page.Icon.rect.width}x{page.Icon.rect.height}" : "Icon: none");
            foreach (var option in page.Options)
            {
                Console.WriteLine($"Checkbox {option.ConfigEntry.Key}, restart required: {option.Config.restartRequired}");
            }
        }
    }
}
