/*
 * Checks how MonsterCatalog turns the config's monster list into weighted options, and how a roll
 * picks among them. World.Start rebuilds the config and level for each case, but
 * EnemyDirector.instance is shared, so a test that adds enemies removes them again in finally.
 * UnityEngine.Random.InitState makes each roll repeatable, and loops over several seeds show that
 * an outcome does not rest on luck.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonsterRoulette.Config;
using MonsterRoulette.Core;
using MonsterRoulette.Spawning;
using Xunit;

namespace MonsterRoulette.Tests;

/// <summary>Which monsters the config resolves to, and how the host rolls among them.</summary>
public class CatalogTests
{
    /// <summary>
    /// Returns only the names, in the order the catalog gives them, for tests that check which
    /// monsters resolve and not their weights.
    /// </summary>
    private static List<string> Resolved() => MonsterCatalog.Resolve(RouletteConfig.Current).ConvertAll(o => o.DisplayName);

    [Fact]
    public void UnusableEntriesAreSkippedAndExactNamesComeFirst()
    {
        EnemySetup queen = World.Enemy("Ghoul Queen", 1f);
        // The queen goes first so that a plain substring search would find it before Ghoul; the
        // expected result shows that the exact name wins.
        EnemyDirector.instance.enemiesDifficulty1.Insert(0, queen);
        try
        {
            World.Start("Crawler = false, 1", "Shade = true, 0", "Ghoul = true, 2", "Wraith = true, 1", "rait = true, 5", "Droid = true, 1");
            RouletteConfig.Current.monsters.AddRange(new[] { new MonsterEntry(" ", 3f), null, new MonsterEntry("", 3f) });
            List<MonsterOption> options = MonsterCatalog.Resolve(RouletteConfig.Current);
            // Blank and null entries make no monster count as present in the file.
            Assert.Contains("Brute = false, 1", File.ReadAllText(RouletteConfig.FilePath));
            // Crawler is off, Shade has weight 0 and Droid needs the modded switch. The rait line
            // adds nothing beyond Wraith, whose weight stays 1, so only two options remain.
            Assert.Equal(new[] { "Ghoul", "Wraith" }, options.ConvertAll(o => o.DisplayName));
            Assert.Equal(new[] { 2f, 1f }, options.ConvertAll(o => o.Weight));
            Assert.Equal(new[] { 2, 3 }, options.ConvertAll(o => o.Tier));
        }
        finally
        {
            EnemyDirector.instance.enemiesDifficulty1.Remove(queen);
        }
    }

    [Fact]
    public void ModdedEnemiesNeedTheirSwitchAndTheFallbackTakesEveryEnemy()
    {
        World.Start("Droid = true, 1", "addModdedEnemies = true");
        Assert.Equal(new[] { "Droid" }, Resolved());
        World.Edit("addModdedEnemies = false");
        // With the switch off, Droid is left out and the list resolves to nothing, so the fallback
        // takes every other enemy.
        Assert.Equal(new[] { "Crawler", "Shade", "Ghoul", "Brute", "Wraith" }, Resolved());
        World.Edit("useAllEnemiesWhenListEmpty = false");
        Assert.Empty(Resolved());
    }

    [Fact]
    public void MegaTakesTwoMonstersFromTheHighestTierThatHoldsTwo()
    {
        for (int seed = 0; seed < 8; seed++)
        {
            UnityEngine.Random.InitState(seed);
            // Crawler and Ghoul outweigh the others nine to one, yet every seed gives Brute and
            // Wraith, so the tier picks the mega pair, not the weight.
            World.Start("enabled = false", "Crawler = true, 9", "Ghoul = true, 9", "Brute = true, 1", "Wraith = true, 1", "megaChallengeRarity = 1");
            RouletteEvent e = World.Roll();
            Assert.True(e.Mega);
            Assert.Equal(new[] { "Brute", "Wraith" }, new[] { e.MonsterName, e.MonsterName2 }.Order());
        }

        // Two monsters that share no tier give no mega pair, even with the minimum tier at 0.
        World.Start("enabled = false", "Crawler = true, 1", "Brute = true, 1", "megaChallengeRarity = 1", "megaChallengeMinTier = 0");
        Assert.False(World.Roll().Mega);
        World.Start("enabled = false", "Brute = true, 1", "megaChallengeRarity = 1");
        RouletteEvent single = World.Roll();
        Assert.False(single.Mega);
        // A single monster gives no second index (-1) and fills all three wheel labels with
        // itself.
        Assert.Equal(-1, single.MonsterIndex2);
        Assert.Equal(new[] { "Brute", "Brute", "Brute" }, single.MonsterLabels);
    }

    [Fact]
    public void ReelHoldsThePickWithinItsSlotLimit()
    {
        for (int seed = 0; seed < 8; seed++)
        {
            UnityEngine.Random.InitState(seed);
            // maxWheelSegments = 1 still yields three distinct labels, and the log names the count
            // and the monster in capitals.
            World.Start("enabled = false", "maxWheelSegments = 1", "enableMegaChallenges = false");
            RouletteEvent e = World.Roll();
            Assert.Equal(3, e.MonsterLabels.Length);
            Assert.Equal(3, e.MonsterLabels.Distinct().Count());
            Assert.Contains($": {e.Count}x {e.MonsterName.ToUpperInvariant()}", World.Output.ToString());
        }

        // A limit of 0 puts all five monsters on the reel.
        World.Start("enabled = false", "maxWheelSegments = 0");
        Assert.Equal(new[] { "Brute", "Crawler", "Ghoul", "Shade", "Wraith" }, World.Roll().MonsterLabels.Order());
    }

    [Fact]
    public void ExtremeCountsComeFromTheTopQuarter()
    {
        var counts = new HashSet<int>();
        for (int seed = 0; seed < 30; seed++)
        {
            UnityEngine.Random.InitState(seed);
            World.Start("enabled = false", "minCount = 1", "maxCount = 8", "extremeCountRarity = 1");
            RouletteEvent e = World.Roll();
            Assert.True(e.Extreme);
            counts.Add(e.Count);
        }
        // For a range of 1 to 8, extreme counts land only on 6, 7 and 8, and 30 seeds are enough
        // to see each of them.
        Assert.Equal(new[] { 6, 7, 8 }, counts.Order());
    }
}
