/*
 * Runs each plugin job end to end from the same loader start the game uses. The jobs are config
 * writing, automatic and chat-started roulettes, the screen, sounds, spawning, the network event
 * and portrait rendering. World.Start loads the plugin with the given config lines on a fresh
 * level. World.Run advances time in seconds, and World.RunToEnd lets the current roulette finish
 * and returns the screen labels it showed. Results are read from the fake game's recorders: the
 * log, chat messages, GUI labels, played sounds, spawned enemies and sent Photon events.
 */
using System.IO;
using System.Linq;
using BepInEx;
using MonsterRoulette.Config;
using MonsterRoulette.Core;
using MonsterRoulette.Events;
using MonsterRoulette.UI;
using Photon.Pun;
using Photon.Realtime;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

namespace MonsterRoulette.Tests;

/// <summary>One test a job of shared/jobs.md, run from Plugin as the loader starts it.</summary>
public class JobTests
{
    [Fact]
    public void LoadWritesTheConfigAndSetsTheComponentsGoing()
    {
        World.Start();
        string path = Path.Combine(Paths.BepInExRootPath, "config", "ValneBex.MonsterRoulette.cfg");
        // The load line carries the version and the full config path under BepInEx's config
        // folder.
        Assert.Contains($"MonsterRoulette 3.0.0 loaded. Config: {path}", World.LoadOutput);
        // Defaults are written to the file, among them the 8 s start delay.
        Assert.Contains("startDelaySeconds = 8", File.ReadAllText(path));
        GameObject holder = RouletteDirector.Instance.gameObject;
        // The director, screen and audio are components of one GameObject, which also carries the
        // round-start listener.
        Assert.Same(holder, RouletteUI.Instance.gameObject);
        Assert.Same(holder, RouletteAudio.Instance.gameObject);
        Assert.NotNull(holder.GetComponent<RoundStartListener>());
    }

    [Fact]
    public void ConfigEditsCountAtTheNextStartAndMissingMonstersAreAppended()
    {
        World.Start("enabled = false", "Ghoul = true, 2", "Wra = true, 1");
        string path = RouletteConfig.FilePath;
        // Editing the file after the start still changes the next roll, so the config is read
        // again when a roulette begins; setting both minCount and maxCount to 4 forces a count of
        // 4.
        File.WriteAllText(path, File.ReadAllText(path).Replace("minCount = 1", "minCount = 4").Replace("maxCount = 15", "maxCount = 4"));
        Assert.Equal(4, World.Roll().Count);

        string text = File.ReadAllText(path);
        Assert.Contains("Ghoul = true, 2", text);
        // Names as typed stay untouched. Because Wra already covers Wraith, no Wraith line is
        // appended, and modded Droid is never appended, while Crawler is added switched off.
        Assert.Contains("Wra = true, 1", text);
        Assert.Contains("Crawler = false, 1", text);
        Assert.DoesNotContain("Wraith =", text);
        Assert.DoesNotContain("Droid =", text);
        RouletteConfig.Reload();
        // An appended line reads back as disabled with weight 1.
        Assert.Contains(RouletteConfig.Current.monsters, m => m.name == "Brute" && !m.enabled && m.weight == 1f);
    }

    [Fact]
    public void AutomaticRouletteStartsOnceTheStartDelayHasPassed()
    {
        World.Start("startDelaySeconds = 3");
        // 2.9 s is short of the 3 s delay; 0.2 s more passes it.
        World.Run(2.9f);
        Assert.DoesNotContain("Monster Roulette #", World.Output.ToString());
        World.Run(0.2f);
        Assert.Contains("Monster Roulette #", World.Output.ToString());
        World.RunToEnd();
        Assert.NotEmpty(Enemies.Spawned);
    }

    [Fact]
    public void NormalEnemiesAreZeroedOnARouletteLevelOnly()
    {
        World.Start();
        // On a roulette level, the game's own 3 spawns are skipped; turning off
        // onlyRouletteMonsters or setting a 0% chance keeps them.
        Assert.Contains("skipping 3 normal enemy spawns", World.Output.ToString());
        Assert.Contains("the level spawns 0 enemies of its own", World.Output.ToString());

        World.Start("onlyRouletteMonsters = false");
        Assert.Contains("the level spawns 3 enemies of its own", World.Output.ToString());
        World.Start("triggerChancePercent = 0");
        Assert.Contains("the level spawns 3 enemies of its own", World.Output.ToString());
    }

    [Fact]
    public void RouletteCommandStartsARouletteForTheHost()
    {
        World.Start("enabled = false");
        // The command matches regardless of case.
        DebugCommandHandler.Type("/ROULETTE");
        Assert.Contains("Monster Roulette #", World.Output.ToString());
    }

    [Fact]
    public void PortraitsCommandSavesEveryPortraitAsPng()
    {
        World.Start("enabled = false");
        DebugCommandHandler.Type("/roulette portraits");
        string folder = Path.Combine(Paths.BepInExRootPath, "MonsterRoulette", "portraits");
        string[] files = Directory.GetFiles(folder, "*.png");
        // Every enemy that has a portrait is saved under its name, Droid included; Shade has none
        // and is only logged.
        Assert.Equal(new[] { "Brute.png", "Crawler.png", "Droid.png", "Ghoul.png", "Wraith.png" }, files.Select(Path.GetFileName).Order());
        // The first four bytes must be the start of the PNG signature.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(files[0])[..4]);
        Assert.Contains("Saved 5 portraits to BepInEx/MonsterRoulette/portraits", SemiFunc.Messages);
        Assert.Contains("No portrait: Shade", World.Output.ToString());
    }

    [Fact]
    public void RollIsLoggedAndNeedsAMonster()
    {
        World.Start("enabled = false", "Brute = true, 1", "minCount = 2", "maxCount = 2", "enableMegaChallenges = false");
        DebugCommandHandler.Type("/roulette");
        Assert.Contains("Monster Roulette #", World.Output.ToString());
        Assert.Contains(": 2x BRUTE", World.Output.ToString());

        World.Start("enabled = false", "useAllEnemiesWhenListEmpty = false");
        DebugCommandHandler.Type("/roulette");
        // With the fallback off and no monster enabled in the default list, the roll only warns
        // and starts nothing.
        Assert.Contains("[Warning: MonsterRoulette] Monster Roulette: no monster from the config could be found", World.Output.ToString());
        Assert.DoesNotContain("Monster Roulette #", World.Output.ToString());
    }

    [Fact]
    public void HostBroadcastIsPlayedByAClient()
    {
        World.Start("enabled = false");
        RouletteEvent sent = World.Roll();
        // The host sends exactly one event, to the other players and reliably.
        var (evt, receivers, reliable) = PhotonNetwork.Sent.Single();
        Assert.Equal(ReceiverGroup.Others, receivers);
        Assert.True(reliable);

        World.Start("enabled = false");
        SemiFunc.Multiplayer = true;
        SemiFunc.MasterClient = false;
        PhotonNetwork.Receive(evt);
        // A client replaying the captured event shows the intro title after Intro seconds, but
        // never spawns.
        World.Run(sent.Intro);
        Assert.Contains("MONSTER ROULETTE", GUI.Labels);
        World.RunToEnd();
        Assert.Empty(Enemies.Spawned);
    }

    [Fact]
    public void ScreenShowsEachPhaseAndIsDroppedWhenTheLevelIsLeft()
    {
        // Mega rarity 1 with both Brute and Wraith enabled brings up the mega warning within the
        // first second.
        World.Start("enabled = false", "Brute = true, 1", "Wraith = true, 1", "minCount = 3", "maxCount = 3", "megaChallengeRarity = 1", "extremeCountRarity = 1000");
        DebugCommandHandler.Type("/roulette");
        World.Run(1f);
        Assert.Contains("⚠ ACHTUNG: MEGA-CHALLENGE AKTIVIERT! ⚠", GUI.Labels);
        World.RunToEnd();
        // Wraith and mega are switched off, so the next roll is a plain 3x BRUTE whose phase
        // labels come back in order.
        World.Edit("Wraith = false, 1", "enableMegaChallenges = false");

        DebugCommandHandler.Type("/roulette");
        Assert.Equal(new[] { "Which monster is coming...?", "BRUTE! How many?", "3x BRUTE!", "SPAWNING IN 3...", "SPAWNING IN 2...", "SPAWNING IN 1...", "SURVIVE!" },
            World.RunToEnd());
        Assert.Contains("3x BRUTE", SemiFunc.Messages);
        Assert.Contains("[Game] camera shake 6 for 1.2 s", World.Output.ToString());

        DebugCommandHandler.Type("/roulette");
        World.Run(1f);
        LevelGenerator.Leave();
        // Leaving the level clears the screen within a single frame.
        World.Run(World.Frame);
        Assert.Empty(GUI.Labels);
    }

    [Fact]
    public void SoundsPlayAtTheConfiguredVolume()
    {
        World.Start("enabled = false", "soundVolume = 0.5", "enableMegaChallenges = false");
        DebugCommandHandler.Type("/roulette");
        World.RunToEnd();
        // Plays are counted per clip: one each of alarm, reveal, impact and horn, two clonks,
        // three beeps, several ticks of each pitch and no fanfare in a plain roll. The alarm plays
        // at soundVolume itself, 0.5, but the tick at 0.3.
        var counts = AudioSource.Played.GroupBy(p => p.Clip).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal(1, counts["mr_alarm"]);
        Assert.Equal(3, counts["mr_beep"]);
        Assert.Equal(2, counts["mr_clonk"]);
        Assert.Equal(1, counts["mr_reveal"]);
        Assert.Equal(1, counts["mr_impact"]);
        Assert.Equal(1, counts["mr_horn"]);
        Assert.True(counts["mr_tick"] > 3 && counts["mr_tick_high"] > 3);
        Assert.False(counts.ContainsKey("mr_fanfare"));
        Assert.Contains(("mr_alarm", 0.5f), AudioSource.Played);
        Assert.Contains(("mr_tick", 0.3f), AudioSource.Played);
    }

    [Fact]
    public void MonstersSpawnFarFromThePlayersAndAreSentToThem()
    {
        World.Start("enabled = false", "minCount = 3", "maxCount = 3", "enableMegaChallenges = false");
        DebugCommandHandler.Type("/roulette");
        World.RunToEnd();
        Assert.Equal(3, Enemies.Spawned.Count);
        // Every spawn is at least 18 units from the origin, where the investigate target lies, and
        // the three points differ. Kept monsters get the 999999 limit and are sent to investigate
        // within radius 30.
        Assert.All(Enemies.Spawned, e => Assert.True(e.transform.position.magnitude >= 18f));
        Assert.Equal(3, Enemies.Spawned.Select(e => e.transform.position.ToString()).Distinct().Count());
        Assert.All(Enemies.Spawned, e => Assert.Equal(999999f, e.SpawnedTimeMax));
        Assert.Contains("[Game] enemies sent to investigate (0.0, 0.0, 0.0), radius 30", World.Output.ToString());
    }

    [Fact]
    public void PortraitsAreRenderedOneAFrameAndShownOnTheWheel()
    {
        var director = EnemyDirector.instance;
        EnemySetup golem = World.Enemy("Golem", 1f), hound = World.Enemy("Hound", 1f);
        director.enemiesDifficulty1.AddRange(new[] { golem, hound });
        try
        {
            World.Start("enabled = false", "enableMegaChallenges = false");
            string[] names = { "Crawler", "Ghoul", "Brute", "Wraith", "Droid", "Golem", "Hound" };
            // Portraits not yet cached are rendered one per frame after the start, so one frame
            // adds exactly one and ten more finish all seven.
            int cached = names.Count(n => PortraitCache.Get(n) != null);
            World.Run(World.Frame);
            Assert.Equal(cached + 1, names.Count(n => PortraitCache.Get(n) != null));
            World.Run(10 * World.Frame);
            Assert.All(names, n => Assert.NotNull(PortraitCache.Get(n)));

            DebugCommandHandler.Type("/roulette");
            World.Run(1f);
            // Shade has no portrait and shows as the text label SH, while Golem, now rendered,
            // must not show as GO.
            Assert.Contains("SH", GUI.Labels);
            Assert.DoesNotContain("GO", GUI.Labels);
        }
        finally
        {
            // The shared director gets its added enemies back out even when an assertion fails.
            director.enemiesDifficulty1.RemoveAll(s => s == golem || s == hound);
        }
    }
}
