using System;
using System.Collections.Generic;
using System.Linq;
using MonsterRoulette.Config;
using REPOLib.Modules;
using UnityEngine;

namespace MonsterRoulette.Spawning
{
    /// <summary>
    /// One entry per distinct EnemySetup. Weight is always above 0, and Tier is 1 to 3 following
    /// the director's difficulty lists.
    /// </summary>
    internal sealed class MonsterOption
    {
        public string DisplayName;
        public EnemySetup Setup;
        public float Weight;
        public int Tier;
    }

    /// <summary>
    /// Resolves configured monster names against the enemies the game and its
    /// modpack actually registered, and keeps the config in sync with them.
    /// </summary>
    internal static class MonsterCatalog
    {
        struct Known
        {
            public string DisplayName;
            public string SetupName;
            public EnemySetup Setup;
            public int Tier;
            public bool Modded;
        }

        /// <summary>
        /// Results keep config order. Disabled, blank, zero-weight and unmatched entries are
        /// skipped. Returns an empty list when nothing matches, unless the all-enemies fallback is
        /// on.
        /// </summary>
        public static List<MonsterOption> Resolve(RouletteSettings s)
        {
            var known = CollectEnemies();
            if (!s.addModdedEnemies)
                known = known.Where(k => !k.Modded).ToList();

            // make every found monster appear in the config (as disabled) so the
            // player can switch it on, and so the wheel can show portraits for it
            s = AddMissingToConfig(s, known);

            var result = new List<MonsterOption>();
            foreach (var entry in s.monsters)
            {
                if (entry == null || !entry.enabled || string.IsNullOrWhiteSpace(entry.name) || entry.weight <= 0f)
                    continue;
                // Find checks all exact matches before any substring match. A substring hit takes
                // the first enemy in tier order, so a short name can match an unintended one.
                var match = Find(known, entry.name.Trim());
                if (match == null)
                {
                    Plugin.Log.LogDebug($"Monster '{entry.name}' not found in this game/modpack, skipped.");
                    continue;
                }
                // avoid duplicates when two names point at the same enemy
                if (result.Exists(o => o.Setup == match.Value.Setup)) continue;
                result.Add(new MonsterOption
                {
                    DisplayName = match.Value.DisplayName,
                    Setup = match.Value.Setup,
                    Weight = entry.weight,
                    Tier = match.Value.Tier,
                });
            }
            // The fallback uses every known enemy at weight 1, still without modded ones when
            // those are excluded.
            if (result.Count == 0 && s.useAllEnemiesWhenListEmpty)
                foreach (var k in known)
                    result.Add(new MonsterOption { DisplayName = k.DisplayName, Setup = k.Setup, Weight = 1f, Tier = k.Tier });
            return result;
        }

        static Known? Find(List<Known> known, string name)
        {
            foreach (var k in known)
                if (string.Equals(k.DisplayName, name, StringComparison.OrdinalIgnoreCase)) return k;
            foreach (var k in known)
                if (Contains(k.DisplayName, name) || Contains(k.SetupName, name)) return k;
            return null;
        }

        static bool Contains(string haystack, string needle) =>
            !string.IsNullOrEmpty(haystack) && haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Returns an empty list when no EnemyDirector exists yet. A setup listed in several tiers
        /// appears once, under the lowest tier.
        /// </summary>
        static List<Known> CollectEnemies()
        {
            var list = new List<Known>();
            var director = EnemyDirector.instance;
            if (!director) return list;

            var seen = new HashSet<EnemySetup>();
            var modded = new HashSet<EnemySetup>();
            try
            {
                foreach (var e in Enemies.RegisteredEnemies)
                    if (e) modded.Add(e);
            }
            catch (Exception e) { Plugin.Log.LogDebug($"Could not read REPOLib enemies: {e.Message}"); }

            var tiers = new[] { director.enemiesDifficulty1, director.enemiesDifficulty2, director.enemiesDifficulty3 };
            for (int t = 0; t < tiers.Length; t++)
            {
                var tier = tiers[t];
                if (tier == null) continue;
                foreach (var setup in tier)
                {
                    if (!setup || !seen.Add(setup)) continue;
                    string setupName = setup.name ?? "";
                    // in-game the enemy name lives in its EnemyParent, the setup asset is only "Enemy - X"
                    string displayName = setupName.Replace("Enemy - ", "").Trim();
                    try
                    {
                        var parent = FindEnemyParent(setup);
                        if (parent && !string.IsNullOrWhiteSpace(parent.enemyName))
                            displayName = parent.enemyName.Trim();
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogDebug($"Could not read enemy name of {setupName}: {e.Message}");
                    }
                    list.Add(new Known
                    {
                        DisplayName = displayName,
                        SetupName = setupName,
                        Setup = setup,
                        Tier = t + 1,
                        Modded = modded.Contains(setup),
                    });
                }
            }
            return list;
        }

        /// <summary>The EnemyParent the setup spawns; it carries spawn limits and the enemyName.</summary>
        internal static EnemyParent FindEnemyParent(EnemySetup setup)
        {
            // Returns the first prefab's EnemyParent, inactive children included, or null.
            var objects = setup.spawnObjects;
            if (objects == null) return null;
            foreach (var obj in objects)
            {
                if (obj == null || !obj.IsValid()) continue;
                GameObject prefab = obj.Prefab;
                if (!prefab) continue;
                var parent = prefab.GetComponentInChildren<EnemyParent>(true);
                if (parent) return parent;
            }
            return null;
        }

        /// <summary>
        /// Writes every newly found monster into the config file as a disabled
        /// entry, so the player can toggle it. Entries the player already has,
        /// exactly or as a substring, are left alone.
        /// </summary>
        static RouletteSettings AddMissingToConfig(RouletteSettings s, List<Known> known)
        {
            var found = new List<string>();
            foreach (var k in known)
                if (!found.Contains(k.DisplayName)) found.Add(k.DisplayName);
            // A monster is treated as present when some entry equals its name or is a substring of
            // it. Null and blank entries are skipped as in Resolve: a blank name is a substring of
            // every name.
            RouletteConfig.AddMissingMonsters(found, display => s.monsters.Exists(m =>
                m != null && !string.IsNullOrWhiteSpace(m.name) &&
                (string.Equals(m.name, display, StringComparison.OrdinalIgnoreCase) ||
                display.IndexOf(m.name, StringComparison.OrdinalIgnoreCase) >= 0)));
            return RouletteConfig.Current;
        }

        /// <summary>Every enemy the game knows, for the portrait cache.</summary>
        public static List<KeyValuePair<string, EnemySetup>> AllEnemies()
        {
            var list = new List<KeyValuePair<string, EnemySetup>>();
            foreach (var k in CollectEnemies())
                list.Add(new KeyValuePair<string, EnemySetup>(k.DisplayName, k.Setup));
            return list;
        }
    }
}
