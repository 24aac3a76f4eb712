using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using MonsterRoulette.Config;
using MonsterRoulette.Core;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

namespace MonsterRoulette.Tests;

/// <summary>
/// The small game world, built once, with Plugin loaded into it as the loader does. Start gives each
/// test a new level, the default config with the test's edits, and nothing recorded yet.
/// </summary>
internal static class World
{
    public const float Frame = 1f / 60f;

    /// <summary>Everything the plug-in and the stand-ins printed since Start.</summary>
    public static readonly StringWriter Output = new StringWriter();
    public static readonly string LoadOutput;
    public static readonly GameObject Loader;

    /// <summary>The truck, three points near the player at the origin, and three far ones.</summary>
    public static readonly Vector3[] Points =
    {
        new Vector3(0f, 0f, -2f), new Vector3(4f, 0f, 0f), new Vector3(0f, 0f, 6f), new Vector3(-8f, 0f, 0f),
        new Vector3(30f, 0f, 0f), new Vector3(0f, 0f, -40f), new Vector3(-50f, 0f, 10f),
    };

    static World()
    {
        Paths.BepInExRootPath = Path.Combine(Path.GetTempPath(), "MonsterRouletteTests", "BepInEx");
        if (Directory.Exists(Paths.BepInExRootPath)) Directory.Delete(Paths.BepInExRootPath, true);
        Console.SetOut(Output);

        var world = new GameObject("Game");
        world.AddComponent<GameDirector>().PlayerList.Add(new GameObject("Player").AddComponent<PlayerAvatar>());
        var director = world.AddComponent<EnemyDirector>();
        director.enemiesDifficulty1.AddRange(new[] { Enemy("Crawler", 1f), Enemy("Shade", 0f) });
        director.enemiesDifficulty2.Add(Enemy("Ghoul", 1.5f));
        director.enemiesDifficulty3.AddRange(new[] { Enemy("Brute", 2f), Enemy("Wraith", 2f) });
        EnemySetup droid = Enemy("Droid", 1f);
        Enemies.RegisterEnemy(droid);
        director.enemiesDifficulty2.Add(droid);

        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<Plugin>();
        LoadOutput = Output.ToString();
    }

    public static void Start(params string[] edits)
    {
        // Leaving the level ends a roulette still waiting; one already spawning runs out first.
        LevelGenerator.Leave();
        for (int i = 0; i < 3600 && PlayerLoop.RunningCoroutines > 0; i++) PlayerLoop.Step(Frame);

        File.Delete(RouletteConfig.FilePath);
        RouletteConfig.Init(new ConfigFile(RouletteConfig.FilePath, true));
        Edit(edits);
        SemiFunc.Multiplayer = false;
        SemiFunc.MasterClient = true;
        SemiFunc.Run = RunKind.Level;
        SemiFunc.LevelsCompleted = 1;
        PhotonNetwork.InRoom = false;
        PhotonNetwork.Sent.Clear();
        Enemies.Spawned.Clear();
        AudioSource.Played.Clear();
        SemiFunc.Messages.Clear();
        Output.GetStringBuilder().Clear();
        LevelGenerator.Generate(Points, 0);
    }

    /// <summary>
    /// Writes "key = value" lines into the config file, over the key's own line or else into
    /// [Monsters], and reloads it.
    /// </summary>
    public static void Edit(params string[] lines)
    {
        string text = File.ReadAllText(RouletteConfig.FilePath);
        foreach (string line in lines)
        {
            var own = new Regex($"^{Regex.Escape(line[..line.IndexOf('=')].Trim())} = .*$", RegexOptions.Multiline);
            if (own.IsMatch(text)) text = own.Replace(text, line);
            else text += (text.Contains("\n[Monsters]") ? "" : "\n[Monsters]\n") + line + "\n";
        }
        File.WriteAllText(RouletteConfig.FilePath, text);
        RouletteConfig.Reload();
    }

    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += Frame) PlayerLoop.Step(Frame);
    }

    /// <summary>Runs until no roulette shows or waits to spawn; returns every status line seen, in order.</summary>
    public static List<string> RunToEnd()
    {
        var statuses = new List<string>();
        for (int i = 0; i < 3600 && (i < 2 || PlayerLoop.RunningCoroutines > 0 || GUI.Labels.Count > 0); i++)
        {
            PlayerLoop.Step(Frame);
            if (GUI.Labels.Count > 0 && (statuses.Count == 0 || statuses[^1] != GUI.Labels[^1])) statuses.Add(GUI.Labels[^1]);
        }
        return statuses;
    }

    /// <summary>Starts a roulette online as the host and returns the event it sent.</summary>
    public static RouletteEvent Roll()
    {
        SemiFunc.Multiplayer = true;
        PhotonNetwork.InRoom = true;
        PhotonNetwork.Sent.Clear();
        DebugCommandHandler.Type("/roulette");
        Assert.True(RouletteEvent.TryFromPayload(PhotonNetwork.Sent[^1].Event.CustomData, out RouletteEvent evt));
        return evt;
    }

    /// <summary>An enemy whose prefab holds its EnemyParent and a body of that size; size 0 has no body.</summary>
    public static EnemySetup Enemy(string name, float size)
    {
        var prefab = new GameObject("Enemy - " + name);
        prefab.AddComponent<EnemyParent>().enemyName = name;
        if (size > 0f)
        {
            var body = new GameObject("Body");
            body.transform.SetParent(prefab.transform, false);
            body.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(size, size, size)) };
            body.AddComponent<MeshRenderer>();
        }
        prefab.SetActive(false);
        var setup = new EnemySetup { name = "Enemy - " + name };
        setup.spawnObjects.Add(new PrefabRef { Prefab = prefab });
        return setup;
    }
}
