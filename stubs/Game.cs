// Stand-in for the game's own classes (global namespace): the run state, a level with its path points, the
// enemy and game directors, enemy data, and the chat that runs typed commands. The host program plays the
// game's part through the members marked as the host's.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>What runs now, set by the host's part.</summary>
public enum RunKind
{
    None,
    Level,
    Shop,
    Arena,
    Tutorial,
}

public static class SemiFunc
{
    public static bool Multiplayer;
    public static bool MasterClient = true;
    public static RunKind Run;
    public static int LevelsCompleted;

    /// <summary>Every focus text and big message shown, oldest first.</summary>
    public static readonly List<string> Messages = new List<string>();

    public static bool IsMultiplayer() => Multiplayer;
    public static bool IsMasterClientOrSingleplayer() => !Multiplayer || MasterClient;
    public static bool RunIsLevel() => Run == RunKind.Level;
    public static bool RunIsShop() => Run == RunKind.Shop;
    public static bool RunIsArena() => Run == RunKind.Arena;
    public static bool RunIsTutorial() => Run == RunKind.Tutorial;
    public static int RunGetLevelsCompleted() => LevelsCompleted;

    public static void UIFocusText(string message, Color mainColor, Color flashColor, float time) => Show("Focus", message);

    public static void UIBigMessage(string message, string emoji, float size, Color colorMain, Color colorFlash) => Show("Big message", message);

    private static void Show(string kind, string message)
    {
        Messages.Add(message);
        Console.WriteLine($"[{kind}] {message}");
    }
}

public sealed class PrefabRef
{
    public GameObject Prefab;

    public bool IsValid() => Prefab != null;
}

public sealed class EnemySetup : ScriptableObject
{
    public List<PrefabRef> spawnObjects = new List<PrefabRef>();
}

public sealed class EnemyParent : MonoBehaviour
{
    public string enemyName;
    public GameObject EnableObject;
    public float SpawnedTimeMin = 120f;
    public float SpawnedTimeMax = 240f;
    public float SpawnedTimer;
}

public sealed class PlayerAvatar : MonoBehaviour
{
}

public sealed class LevelPoint : MonoBehaviour
{
    public bool Truck;
}

public sealed class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;

    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty2 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty3 = new List<EnemySetup>();
    private int totalAmount;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>How many enemies of its own the level gets; grows with the levels completed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AmountSetup()
    {
        totalAmount = 2 + SemiFunc.RunGetLevelsCompleted();
    }

    internal void SetupLevel()
    {
        AmountSetup();
        Console.WriteLine($"[Game] the level spawns {totalAmount} enemies of its own");
    }

    public void SetInvestigate(Vector3 position, float radius, bool pathfindOnly) =>
        Console.WriteLine($"[Game] enemies sent to investigate {position}, radius {radius}");
}

public sealed class CameraShake
{
    private readonly string _name;

    public CameraShake(string name)
    {
        _name = name;
    }

    public void Shake(float strength, float time) => Console.WriteLine($"[Game] {_name} {strength} for {time} s");
}

public sealed class GameDirector : MonoBehaviour
{
    public enum gameState
    {
        Load,
        Main,
    }

    public static GameDirector instance;

    public gameState currentState;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public CameraShake CameraShake = new CameraShake("camera shake");
    public CameraShake CameraImpact = new CameraShake("camera impact");

    private void Awake()
    {
        instance = this;
    }
}

public sealed class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;

    public bool Generated;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The host's part: builds a new level with path points at these positions (the one at
    /// truckIndex is the truck), lets the enemy director set up its own enemies, then starts play.
    /// </summary>
    public static LevelGenerator Generate(IList<Vector3> points, int truckIndex)
    {
        if (Instance) UnityEngine.Object.DestroyImmediate(Instance.gameObject);
        var generator = new GameObject("Level Generator").AddComponent<LevelGenerator>();
        for (int i = 0; i < points.Count; i++)
        {
            var point = new GameObject("Level Point " + i).AddComponent<LevelPoint>();
            point.transform.SetParent(generator.transform, false);
            point.transform.position = points[i];
            point.Truck = i == truckIndex;
            generator.LevelPathPoints.Add(point);
        }
        EnemyDirector.instance?.SetupLevel();
        generator.Generated = true;
        GameDirector.instance.currentState = GameDirector.gameState.Main;
        return generator;
    }

    /// <summary>The host's part: the level is left, its generator destroyed and the run state ended.</summary>
    public static void Leave()
    {
        if (Instance) UnityEngine.Object.DestroyImmediate(Instance.gameObject);
        SemiFunc.Run = RunKind.None;
        GameDirector.instance.currentState = GameDirector.gameState.Load;
    }
}

public static class DebugCommandHandler
{
    private static readonly List<ChatCommand> Commands = new List<ChatCommand>();

    public sealed class ChatCommand
    {
        internal readonly string Name;
        internal readonly Action<bool, string[]> Execute;
        internal readonly Func<bool> IsEnabled;

        public ChatCommand(string name, string description, Action<bool, string[]> execute,
            Func<bool, string, string[], List<string>> suggest, Func<bool> isEnabled, bool debugOnly)
        {
            Name = name;
            Execute = execute;
            IsEnabled = isEnabled;
        }
    }

    internal static void Register(ChatCommand command) => Commands.Add(command);

    /// <summary>The host's part: a line typed into the chat; "/name args" runs that command.</summary>
    public static void Type(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || !words[0].StartsWith('/'))
        {
            Console.WriteLine($"[Chat] {line}");
            return;
        }
        ChatCommand command = Commands.FindLast(c => string.Equals(c.Name, words[0][1..], StringComparison.OrdinalIgnoreCase));
        if (command == null || !command.IsEnabled())
        {
            Console.WriteLine($"[Chat] Unknown command: {words[0]}");
            return;
        }
        command.Execute(false, words[1..]);
    }
}
