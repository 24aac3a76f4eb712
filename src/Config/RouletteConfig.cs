using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;

namespace MonsterRoulette.Config
{
    /// <summary>
    /// Reads the loader's config file into <see cref="Current"/>. Every RouletteSettings field is one
    /// entry; the [Monsters] section holds one "Name = enabled, weight" entry per monster.
    /// </summary>
    public static class RouletteConfig
    {
        private const string MonstersSection = "Monsters";
        private const string MonsterDescription =
            "A monster for the wheel: 'enabled, weight', for example 'true, 2'; a higher weight makes it more likely. " +
            "A shorter name matches the first monster whose name holds it.";

        /// <summary>Section, RouletteSettings field and description of each plain entry, in file order.</summary>
        private static readonly (string Section, string Field, string Description)[] Entries =
        {
            ("Trigger", nameof(RouletteSettings.enabled), "Switches the automatic roulette on or off."),
            ("Trigger", nameof(RouletteSettings.triggerChancePercent), "Chance in percent, rolled once a level, that the roulette runs: 0 never, 100 always."),
            ("Trigger", nameof(RouletteSettings.minLevelsCompleted), "Levels that must be completed before the roulette runs; 0 allows the very first level."),
            ("Trigger", nameof(RouletteSettings.startDelaySeconds), "Seconds of game time from the first playable moment of a level until the roulette starts."),
            ("Game", nameof(RouletteSettings.minCount), "Fewest monsters the count wheel can land on."),
            ("Game", nameof(RouletteSettings.maxCount), "Most monsters the count wheel can land on."),
            ("Game", nameof(RouletteSettings.extraTurns), "Extra laps the wheels turn before they settle."),
            ("Table", nameof(RouletteSettings.introSeconds), "Seconds before the monster wheel spins."),
            ("Table", nameof(RouletteSettings.monsterSpinSeconds), "Seconds the monster wheel spins."),
            ("Table", nameof(RouletteSettings.countSpinSeconds), "Seconds the count wheel spins."),
            ("Table", nameof(RouletteSettings.revealHoldSeconds), "Seconds the result is shown before the countdown."),
            ("Table", nameof(RouletteSettings.countdownSeconds), "Seconds of countdown before the monsters spawn."),
            ("Mega and Extreme", nameof(RouletteSettings.enableMegaChallenges), "Allows Mega rolls (two different monsters at once) and Extreme counts (from the top quarter of the count range)."),
            ("Mega and Extreme", nameof(RouletteSettings.megaChallengeRarity), "A Mega roll comes 1 in N roulettes; 1 makes every roll Mega."),
            ("Mega and Extreme", nameof(RouletteSettings.extremeCountRarity), "An Extreme count comes 1 in N roulettes."),
            ("Mega and Extreme", nameof(RouletteSettings.megaChallengeMinTier), "Mega monsters come from this difficulty tier (1 to 3) or above; lower tiers are tried when no pair is found. Below 1, Mega never happens."),
            ("Wheel", nameof(RouletteSettings.maxWheelSegments), "Monster slots on the wheel (3 to 32); 0 or less means every monster."),
            ("Wheel", nameof(RouletteSettings.addModdedEnemies), "Lets enemies that other mods add onto the wheel."),
            ("Wheel", nameof(RouletteSettings.uiScale), "Size of the roulette on screen."),
            ("Spawning", nameof(RouletteSettings.minSpawnDistanceFromPlayers), "Minimum distance between a spawn point and the players."),
            ("Spawning", nameof(RouletteSettings.delayBetweenSpawns), "Seconds between the monsters of a group."),
            ("Spawning", nameof(RouletteSettings.alertMonstersToPlayers), "Spawned monsters are sent to investigate a player."),
            ("Spawning", nameof(RouletteSettings.useAllEnemiesWhenListEmpty), "When no monster of the [Monsters] section can be used, every enemy is."),
            ("Spawning", nameof(RouletteSettings.onlyRouletteMonsters), "On a roulette level the level's own enemies are not spawned."),
            ("Spawning", nameof(RouletteSettings.keepMonstersSpawned), "Roulette monsters are kept from despawning."),
            ("Sound", nameof(RouletteSettings.soundVolume), "Volume of the roulette's sounds, 0 to 1."),
        };

        private static ConfigFile _file;
        private static readonly List<(ConfigEntryBase Entry, FieldInfo Field)> Plain = new List<(ConfigEntryBase, FieldInfo)>();
        private static readonly List<ConfigEntry<string>> Monsters = new List<ConfigEntry<string>>();

        /// <summary>The settings as last read.</summary>
        public static RouletteSettings Current { get; private set; } = new RouletteSettings();

        public static string FilePath => _file.ConfigFilePath;

        /// <summary>Binds every entry to the loader's file, writing the defaults where it has none, and reads it.</summary>
        public static void Init(ConfigFile config)
        {
            _file = config;
            Plain.Clear();
            Monsters.Clear();
            var defaults = new RouletteSettings();
            foreach (var (section, name, description) in Entries)
            {
                FieldInfo field = typeof(RouletteSettings).GetField(name);
                object value = field.GetValue(defaults);
                ConfigEntryBase entry = value switch
                {
                    int i => config.Bind(section, name, i, description),
                    float f => config.Bind(section, name, f, description),
                    _ => config.Bind(section, name, (bool)value, description),
                };
                Plain.Add((entry, field));
            }
            Read();
        }

        /// <summary>Reads the file again, so an edit made while the game runs counts from now on.</summary>
        public static void Reload()
        {
            _file.Reload();
            Read();
        }

        /// <summary>
        /// Adds each name that isPresent says is absent to the [Monsters] section as a disabled entry of
        /// weight 1; the file is written only when something was added.
        /// </summary>
        public static void AddMissingMonsters(List<string> names, Func<string, bool> isPresent)
        {
            bool added = false;
            foreach (string name in names)
            {
                if (isPresent(name)) continue;
                Current.monsters.Add(ToMonster(BindMonster(name)));
                added = true;
            }
            if (added) _file.Save();
        }

        private static void Read()
        {
            // The player's own monster entries are unknown to the loader until they are bound, so
            // their keys are taken from the file itself.
            string section = null;
            foreach (string raw in File.Exists(FilePath) ? File.ReadAllLines(FilePath) : Array.Empty<string>())
            {
                string line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (section == MonstersSection && !line.StartsWith('#') && line.IndexOf('=') > 0)
                    BindMonster(line[..line.IndexOf('=')].Trim());
            }

            var settings = new RouletteSettings();
            foreach (var (entry, field) in Plain)
                field.SetValue(settings, entry.BoxedValue);
            foreach (ConfigEntry<string> entry in Monsters)
                settings.monsters.Add(ToMonster(entry));
            Current = settings;
        }

        /// <summary>A monster the file does not have yet is written disabled, with weight 1.</summary>
        private static ConfigEntry<string> BindMonster(string name)
        {
            ConfigEntry<string> entry = Monsters.Find(m => m.Definition.Key == name);
            if (entry == null)
            {
                entry = _file.Bind(MonstersSection, name, "false, 1", MonsterDescription);
                Monsters.Add(entry);
            }
            return entry;
        }

        /// <summary>"enabled, weight": anything but true disables; a missing weight counts as 1, an unreadable one as 0.</summary>
        private static MonsterEntry ToMonster(ConfigEntry<string> entry)
        {
            string[] parts = entry.Value.Split(',');
            float weight = 1f;
            if (parts.Length > 1) float.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out weight);
            return new MonsterEntry(entry.Definition.Key, weight)
            {
                enabled = bool.TryParse(parts[0].Trim(), out bool on) && on,
            };
        }
    }
}
