/*
 * Exercises the host's per-level decision, the guards on the /roulette command, the timed spawn
 * and the handling of received network events. Each test drives the fake game through static
 * switches on SemiFunc and LevelGenerator. It then steps time with World.Run or World.RunToEnd and
 * reads World.Output, SemiFunc.Messages, GUI.Labels and Enemies.Spawned.
 */
using System.Linq;
using ExitGames.Client.Photon;
using MonsterRoulette.Events;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

namespace MonsterRoulette.Tests;

/// <summary>The host's decision, the chat command's guards, spawning and receiving.</summary>
public class DirectorTests
{
    /// <summary>
    /// The level is generated first because the decision is kept per level, so only a new level
    /// makes the director roll again.
    /// </summary>
    private static bool DecideOnNewLevel(RunKind run)
    {
        SemiFunc.Run = run;
        LevelGenerator.Generate(World.Points, 0);
        return RouletteDirector.DecideForThisLevel();
    }

    [Fact]
    public void DecisionNeedsAPlayableLevelTheLevelsCompletedAndTheChance()
    {
        World.Start("minLevelsCompleted = 2");
        SemiFunc.LevelsCompleted = 2;
        // Only a normal level qualifies; shop, arena and tutorial are refused even though the
        // completed-level count is met.
        Assert.True(DecideOnNewLevel(RunKind.Level));
        Assert.False(DecideOnNewLevel(RunKind.Shop));
        Assert.False(DecideOnNewLevel(RunKind.Arena));
        Assert.False(DecideOnNewLevel(RunKind.Tutorial));
        SemiFunc.LevelsCompleted = 1;
        // One level short of minLevelsCompleted = 2 is refused.
        Assert.False(DecideOnNewLevel(RunKind.Level));
        SemiFunc.LevelsCompleted = 2;
        World.Edit("triggerChancePercent = 0");
        Assert.False(DecideOnNewLevel(RunKind.Level));
        World.Edit("triggerChancePercent = 100", "enabled = false");
        Assert.False(DecideOnNewLevel(RunKind.Level));
    }

    [Fact]
    public void DecisionIsRolledOnceALevel()
    {
        World.Start("triggerChancePercent = 50");
        var seen = Enumerable.Range(0, 40).Select(_ =>
        {
            bool first = DecideOnNewLevel(RunKind.Level);
            // Asking again on the same level must give the first answer back, and 40 levels at 50%
            // must show both answers.
            Assert.All(Enumerable.Range(0, 10), _ => Assert.Equal(first, RouletteDirector.DecideForThisLevel()));
            return first;
        }).Distinct().Count();
        Assert.Equal(2, seen);
    }

    [Fact]
    public void AutomaticRouletteFollowsTheSameDecisionAsTheEnemyPatch()
    {
        // A fixed seed keeps the eight levels reproducible, and at 50% they must include both a
        // roulette level and a plain one.
        UnityEngine.Random.InitState(3);
        var outcomes = new System.Collections.Generic.HashSet<bool>();
        for (int level = 0; level < 8; level++)
        {
            World.Start("triggerChancePercent = 50", "startDelaySeconds = 0.5");
            bool zeroed = World.Output.ToString().Contains("the level spawns 0 enemies");
            // Once the 0.5 s start delay has passed, a roulette has started on exactly the levels
            // whose own enemies were zeroed.
            World.Run(1f);
            Assert.Equal(zeroed, World.Output.ToString().Contains("Monster Roulette #"));
            outcomes.Add(zeroed);
        }
        Assert.Equal(2, outcomes.Count);
    }

    [Fact]
    public void RouletteCommandIsRefusedToClientsOutsideLevelsAndWhileOneRuns()
    {
        World.Start("enabled = false");
        SemiFunc.Multiplayer = true;
        SemiFunc.MasterClient = false;
        DebugCommandHandler.Type("/roulette");
        // Single also proves that the client gets exactly one refusal message.
        Assert.Equal("Only the host can start the Monster Roulette.", SemiFunc.Messages.Single());

        SemiFunc.MasterClient = true;
        LevelGenerator.Leave();
        DebugCommandHandler.Type("/roulette");
        Assert.Equal("Monster Roulette only works inside a level.", SemiFunc.Messages[^1]);

        World.Start("enabled = false");
        DebugCommandHandler.Type("/roulette");
        World.Run(5f);
        // The second command comes 5 s in, while the first roulette is still running, and must not
        // start another.
        DebugCommandHandler.Type("/roulette");
        Assert.Single(World.Output.ToString().Split('\n'), l => l.Contains("Monster Roulette #"));
    }

    [Fact]
    public void NothingSpawnsOnceTheLevelHasChangedOrForAClient()
    {
        World.Start("enabled = false");
        DebugCommandHandler.Type("/roulette");
        World.Run(5f);
        // A new level generated mid-roulette stops the spawn, even though the timer runs to its
        // end.
        LevelGenerator.Generate(World.Points, 0);
        World.RunToEnd();
        Assert.Empty(Enemies.Spawned);

        World.Start("enabled = false");
        SemiFunc.Multiplayer = true;
        DebugCommandHandler.Type("/roulette");
        World.Run(5f);
        // Losing host status before the spawn time also stops the spawn.
        SemiFunc.MasterClient = false;
        World.RunToEnd();
        Assert.Empty(Enemies.Spawned);
    }

    [Fact]
    public void WithoutFarPointsTheFarthestAreTakenAndTheSwitchesAreHonoured()
    {
        World.Start("enabled = false", "minCount = 2", "maxCount = 2", "enableMegaChallenges = false", "minSpawnDistanceFromPlayers = 1000",
            "keepMonstersSpawned = false", "alertMonstersToPlayers = false");
        DebugCommandHandler.Type("/roulette");
        World.RunToEnd();
        // No point lies 1000 away, so the two farthest points are used instead.
        Assert.Equal(new[] { "(-50.0, 0.0, 10.0)", "(0.0, 0.0, -40.0)" }, Enemies.Spawned.Select(e => e.transform.position.ToString()));
        // With keepMonstersSpawned off, the enemies keep a 240 s limit rather than 999999.
        Assert.All(Enemies.Spawned, e => Assert.Equal(240f, e.SpawnedTimeMax));
        Assert.DoesNotContain("sent to investigate", World.Output.ToString());
    }

    [Fact]
    public void ClientRefusesAnInvalidEventAndTheHostIgnoresItsOwn()
    {
        World.Start("enabled = false");
        SemiFunc.Multiplayer = true;
        SemiFunc.MasterClient = false;
        // A two-entry payload makes the client warn and draw nothing.
        PhotonNetwork.Receive(new EventData { Code = 0, CustomData = new object[] { 1, "two" } });
        World.Run(1f);
        Assert.Contains("[Warning: MonsterRoulette] Received invalid roulette event.", World.Output.ToString());
        Assert.Empty(GUI.Labels);

        SemiFunc.MasterClient = true;
        World.Output.GetStringBuilder().Clear();
        // The output is cleared first, so any line at all would show that the host reacted to the
        // event.
        PhotonNetwork.Receive(new EventData { Code = 0, CustomData = new object[] { 1, "two" } });
        Assert.Empty(World.Output.ToString());
    }
}
