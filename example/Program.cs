// The start: plays the mod loader's part (loading Plugin) and the game's part (a small world, a level, the
// chat) on the stand-ins in stubs/, and prints what a player would see and hear, each line with its
// simulated time. Each line of standard input is typed into the chat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MonsterRoulette;
using MonsterRoulette.Config;
using REPOLib.Modules;
using UnityEngine;

Console.SetOut(new SimTimeWriter(Console.Out));

// The game: two players, and an enemy director with its three difficulty tiers.
var world = new GameObject("Game");
var game = world.AddComponent<GameDirector>();
game.PlayerList.Add(Player(new Vector3(0f, 0f, 0f)));
game.PlayerList.Add(Player(new Vector3(3f, 0f, 2f)));
var director = world.AddComponent<EnemyDirector>();
director.enemiesDifficulty1.AddRange(new[] { Enemy("Ceiling Eye", 0.5f), Enemy("Crawler", 0.8f), Enemy("Shade", 0f) });
director.enemiesDifficulty2.AddRange(new[] { Enemy("Ghoul", 1.6f), Enemy("Banshee", 1.8f) });
director.enemiesDifficulty3.AddRange(new[] { Enemy("Brute", 2.6f), Enemy("Stalker", 2.2f), Enemy("Wraith", 2.4f) });
// One more enemy that a mod registered.
EnemySetup droid = Enemy("Clockwork Droid", 1.4f);
Enemies.RegisterEnemy(droid);
director.enemiesDifficulty2.Add(droid);

// The loader: BepInEx/ under the working folder, and the plug-in added to its manager object.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// A level: a dozen path points, the first of them the truck, some far from the players.
SemiFunc.Run = RunKind.Level;
SemiFunc.LevelsCompleted = 1;
LevelGenerator.Generate(new[]
{
    new Vector3(0f, 0f, -4f), new Vector3(6f, 0f, 4f), new Vector3(-8f, 0f, 6f), new Vector3(12f, 0f, -3f),
    new Vector3(20f, 0f, 14f), new Vector3(-26f, 0f, 9f), new Vector3(31f, 0f, -22f), new Vector3(-18f, 1f, -30f),
    new Vector3(40f, 2f, 35f), new Vector3(-45f, 0f, 40f), new Vector3(52f, 0f, 0f), new Vector3(5f, 0f, 60f),
}, 0);

const float Frame = 1f / 60f;
string status = null;
RunUntilQuiet(RouletteConfig.Current.startDelaySeconds + 1f);
string line;
while ((line = Console.In.ReadLine()) != null)
{
    Console.WriteLine($"> {line}");
    DebugCommandHandler.Type(line);
    RunUntilQuiet(1f);
}

// Runs the game at 60 frames a simulated second, at least minSeconds and then until no roulette shows
// or waits to spawn.
void RunUntilQuiet(float minSeconds)
{
    float start = Time.time;
    while (Time.time - start < 600f)
    {
        PlayerLoop.Step(Frame);
        // The status line is the last text the roulette draws; each new one is a new phase.
        string now = GUI.Labels.Count > 0 ? GUI.Labels[^1] : null;
        if (now != status && now != null)
            Console.WriteLine("[Screen] " + string.Join(" | ", GUI.Labels.Distinct()));
        status = now;
        if (Time.time - start >= minSeconds && PlayerLoop.RunningCoroutines == 0 && GUI.Labels.Count == 0)
            break;
    }
    if (AudioSource.Played.Count > 0)
        Console.WriteLine("[Sound] " + string.Join(", ", AudioSource.Played.GroupBy(p => p.Clip).Select(g => $"{g.Key} x{g.Count()}")));
    AudioSource.Played.Clear();
}

static PlayerAvatar Player(Vector3 position)
{
    var player = new GameObject("Player").AddComponent<PlayerAvatar>();
    player.transform.position = position;
    return player;
}

// An enemy setup whose prefab holds an EnemyParent and a body of that size; a size of 0 has no body.
static EnemySetup Enemy(string name, float size)
{
    var prefab = new GameObject("Enemy - " + name);
    var parent = prefab.AddComponent<EnemyParent>();
    parent.enemyName = name;
    if (size > 0f)
    {
        var body = new GameObject("Body");
        body.transform.SetParent(prefab.transform, false);
        body.transform.localPosition = new Vector3(0f, size / 2f, 0f);
        body.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(size * 0.6f, size, size * 0.6f)) };
        body.AddComponent<MeshRenderer>();
        parent.EnableObject = body;
    }
    // A prefab is not in play itself.
    prefab.SetActive(false);
    var setup = new EnemySetup { name = "Enemy - " + name };
    setup.spawnObjects.Add(new PrefabRef { Prefab = prefab });
    return setup;
}

/// <summary>Puts the simulated time in front of every line printed.</summary>
sealed class SimTimeWriter(TextWriter inner) : TextWriter
{
    public override Encoding Encoding => inner.Encoding;

    public override void WriteLine(string value) => inner.WriteLine($"[{Time.time,7:0.00}s] {value}");
}
