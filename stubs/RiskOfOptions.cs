// Plain stand-in for the settings-menu mod (RiskOfOptions): it keeps what each mod registers, by
// GUID, and draws no menu.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static Dictionary<string, ModPage> Pages { get; } = new Dictionary<string, ModPage>();

        public static void SetModDescription(string description, string modGuid, string modName) =>
            Page(modGuid).Description = description;

        public static void SetModIcon(Sprite iconSprite, string modGuid, string modName) =>
            Page(modGuid).Icon = iconSprite;

        /// <summary>
        /// Only checkboxes are accepted and modName is ignored here, unlike RiskOfOptions, which
        /// takes any BaseOption and uses the name for the mod's page.
        /// </summary>
        public static void AddOption(CheckBoxOption option, string modGuid, string modName) =>
            Page(modGuid).Options.Add(option);

        private static ModPage Page(string modGuid) =>
            Pages.TryGetValue(modGuid, out var page) ? page : Pages[modGuid] = new ModPage();
    }

    public class ModPage
    {
        public string Description;
        public Sprite Icon;
        public readonly List<CheckBoxOption> Options = new List<CheckBoxOption>();
    }
}

namespace RiskOfOptions.Options
{
    public class CheckBoxOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry, CheckBoxConfig config)
        {
            ConfigEntry = configEntry;
            Config = config;
        }

        public ConfigEntry<bool> ConfigEntry { get; }
        public CheckBoxConfig Config { get; }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class CheckBoxConfig
    {
        public bool restartRequired;
    }
}
