using System.Collections;
using System.Collections.Generic;
using MonsterRoulette.Config;
using MonsterRoulette.Core;
using MonsterRoulette.Network;
using MonsterRoulette.Spawning;
using UnityEngine;

namespace MonsterRoulette.Events;

/// <summary>
/// Runs the monster roulette for the current round. The roll, the wheel contents and the
/// schedule are all computed here by the host and handed to every client through Photon, so
/// everybody sees the same reels and stops on the same monster.
///
/// Online the reels rely on one shared clock (see <see cref="NetTime"/>).
/// </summary>
internal sealed class RouletteDirector : MonoBehaviour
{
    public static RouletteDirector Instance { get; private set; }

    private int _eventCounter;
    private bool _running;

    private static bool? _levelDecision;
    private static int _decisionLevelId;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The independent roulette roll. Yes or no, once per level, ticked by the level itself
    /// through <see cref="RoundStartListener"/>.
    ///
    /// Deliberately not part of the wheel: the wheel only decides which monster and how many,
    /// once this roll has said that the roulette runs at all.
    /// </summary>
    public static bool DecideForThisLevel()
    {
        // The cache is keyed by the generator's instance id. A value of 0 means no generator, so
        // every level-less call shares that key.
        int levelId = LevelGenerator.Instance != null ? LevelGenerator.Instance.GetInstanceID() : 0;
        // On the same level, a repeated call returns the earlier answer instead of rolling the
        // chance again.
        if (_levelDecision.HasValue && _decisionLevelId == levelId)
        {
            return _levelDecision.Value;
        }

        _decisionLevelId = levelId;

        // The config is reloaded first so that edits to the file count at the moment of the
        // decision.
        RouletteConfig.Reload();
        RouletteSettings settings = RouletteConfig.Current;
        // Random.Range(0, 100) yields 0..99, so a chance of 0 never fires and 100 or more always
        // fires.
        bool enabled = settings.enabled
            && SemiFunc.RunIsLevel()
            && !SemiFunc.RunIsArena()
            && !SemiFunc.RunIsShop()
            && !SemiFunc.RunIsTutorial()
            && SemiFunc.RunGetLevelsCompleted() >= settings.minLevelsCompleted
            && Random.Range(0, 100) < settings.triggerChancePercent;

        _levelDecision = enabled;

        return enabled;
    }

    /// <summary>
    /// Called once, the moment the level is generated and the match is actually in play.
    /// </summary>
    public void OnRoundStarted()
    {
        bool enabled = DecideForThisLevel();
        _levelDecision = null; // one roll a level, and only while that level is loaded

        if (enabled)
        {
            StartRoulette();
        }
    }

    /// <summary>Manual start. Host only: everywhere else it only shows a message.</summary>
    public void TryStartManual()
    {
        // Only the host rolls and broadcasts. A client starting its own roulette would show reels
        // nobody else sees.
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            SemiFunc.UIFocusText("Only the host can start the Monster Roulette.", Color.white, Color.red, 3f);
            return;
        }

        if (RoundStartListener.CurrentPlayableLevelId() == 0)
        {
            SemiFunc.UIFocusText("Monster Roulette only works inside a level.", Color.white, Color.red, 3f);
            return;
        }

        RouletteConfig.Reload();
        StartRoulette();
    }

    private void StartRoulette()
    {
        // SpawnWhenDone sets _running before its first yield, so the flag is already true when
        // StartCoroutine returns.
        if (_running)
        {
            return;
        }

        RouletteSettings settings = RouletteConfig.Current;
        List<MonsterOption> wheel = MonsterCatalog.Resolve(settings);
        if (wheel.Count == 0)
        {
            Plugin.Log.LogWarning("Monster Roulette: no monster from the config could be found. Check the [Monsters] section of the config.");
            return;
        }

        // One in N: Random.Range(0, N) hits 0 once per N values. An N of 1 fires every time.
        bool mega = settings.enableMegaChallenges
            && Random.Range(0, settings.megaChallengeRarity) == 0;
        bool extreme = settings.enableMegaChallenges
            && Random.Range(0, settings.extremeCountRarity) == 0;

        MonsterOption picked;
        MonsterOption picked2 = null;
        // If no heavy pair exists, this falls back to a single weighted pick and clears mega so
        // the broadcast never claims two monsters.
        if (!mega || !TryPickHeavyPair(wheel, settings.megaChallengeMinTier, out picked, out picked2))
        {
            mega = false;
            picked = PickWeighted(wheel);
        }
        List<MonsterOption> segments = BuildReel(wheel, settings.maxWheelSegments, picked, picked2);

        RouletteEvent evt = RouletteEvent.FromSettings(settings, ++_eventCounter);
        evt.MonsterLabels = segments.ConvertAll(o => o.DisplayName).ToArray();
        // The index points into the shuffled reel, not into the config list.
        evt.MonsterIndex = segments.IndexOf(picked);
        evt.Mega = mega;
        evt.MonsterIndex2 = mega ? segments.IndexOf(picked2) : -1;
        evt.Extreme = extreme;
        // The upper bound is maxCount + 1 because integer Random.Range excludes it. For 1..15,
        // Extreme rolls from max(1, ceil(11.25)) = 12 up to 15.
        evt.Count = extreme
            ? Random.Range(Mathf.Max(settings.minCount, Mathf.CeilToInt(settings.maxCount * 0.75f)), settings.maxCount + 1)
            : Random.Range(settings.minCount, settings.maxCount + 1);
        // Reel stop offsets are rolled once here, so every client stops at the same spot.
        evt.JitterA = Random.Range(-0.4f, 0.4f);
        evt.JitterB = Random.Range(-0.4f, 0.4f);
        evt.JitterCount = Random.Range(-0.4f, 0.4f);
        // The reels start 0.4 s ahead on the shared clock, which gives the broadcast that lead
        // before they begin.
        evt.StartTime = NetTime.Now + 0.4;

        Plugin.Log.LogInfo($"Monster Roulette #{evt.EventId}: {evt.ResultText}{(mega ? " [MEGA]" : "")}{(extreme ? " [EXTREME COUNT]" : "")}");
        RouletteNetwork.Broadcast(evt);
        // The level id is captured now so the wait can notice the level being left.
        StartCoroutine(SpawnWhenDone(evt, picked, picked2, RoundStartListener.CurrentPlayableLevelId()));
    }

    private IEnumerator SpawnWhenDone(RouletteEvent evt, MonsterOption picked, MonsterOption picked2, int levelId)
    {
        _running = true;

        double spawnAt = evt.StartTime + evt.SpawnAt;
        while (NetTime.Now < spawnAt)
        {
            // If the level changed or ended, nothing spawns.
            if (RoundStartListener.CurrentPlayableLevelId() != levelId)
            {
                _running = false;
                yield break;
            }

            yield return null;
        }

        // Both groups use the same Count, so a Mega roll spawns twice that many monsters.
        yield return MonsterSpawner.SpawnGroup(picked.Setup, evt.Count, RouletteConfig.Current);
        if (picked2 != null)
        {
            yield return MonsterSpawner.SpawnGroup(picked2.Setup, evt.Count, RouletteConfig.Current);
        }

        _running = false;
    }

    /// <summary>
    /// Tiers are tried from minTier down to 1 until two monsters with different Setups exist. With
    /// minTier below 1 it returns false.
    /// </summary>
    private static bool TryPickHeavyPair(List<MonsterOption> options, int minTier,
        out MonsterOption a, out MonsterOption b)
    {
        a = b = null;
        for (int tier = minTier; tier >= 1; tier--)
        {
            List<MonsterOption> heavy = options.FindAll(o => o.Tier >= tier);
            if (heavy.Count < 2)
            {
                continue;
            }

            a = PickWeighted(heavy);
            MonsterOption first = a;
            // Every entry sharing the first pick's Setup is removed, so the second is always a
            // different monster.
            heavy.RemoveAll(o => o.Setup == first.Setup);
            if (heavy.Count > 0)
            {
                b = PickWeighted(heavy);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The options list must not be empty. Example: weights 1 and 3 with a roll of 2.5 leave 1.5,
    /// then -1.5, so the second is chosen.
    /// </summary>
    private static MonsterOption PickWeighted(List<MonsterOption> options)
    {
        float total = 0f;
        foreach (MonsterOption o in options) total += o.Weight;

        float roll = Random.Range(0f, total);
        foreach (MonsterOption o in options)
        {
            roll -= o.Weight;
            if (roll <= 0f) return o;
        }

        // This is reached only when float rounding leaves the roll just above zero.
        return options[options.Count - 1];
    }

    private static List<MonsterOption> BuildReel(List<MonsterOption> options, int maxSegments,
        MonsterOption picked, MonsterOption picked2)
    {
        // A limit of 0 or less means every option, but the reel is still clamped to 3..32 slots.
        if (maxSegments <= 0) maxSegments = options.Count;
        maxSegments = Mathf.Clamp(maxSegments, 3, 32);

        List<MonsterOption> pool = new List<MonsterOption>(options);
        // The picks are taken out of the pool so they appear exactly once before any padding.
        pool.Remove(picked);
        if (picked2 != null) pool.Remove(picked2);
        Shuffle(pool);

        int keep = picked2 != null ? 2 : 1;
        // Slots are reserved for the picks so the reel never exceeds maxSegments.
        List<MonsterOption> reel = pool.GetRange(0, Mathf.Min(pool.Count, maxSegments - keep));
        reel.Insert(Random.Range(0, reel.Count + 1), picked);
        // Below three slots, the reel is padded by repeating existing entries, so a one-monster
        // wheel becomes three copies.
        if (picked2 != null) reel.Insert(Random.Range(0, reel.Count + 1), picked2);
        while (reel.Count < 3) reel.Add(reel[reel.Count % keep]);

        return reel;
    }

    /// <summary>
    /// This is a Fisher–Yates shuffle. j includes i so an element may stay in place.
    /// </summary>
    private static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}

/// <summary>
/// Asks the game one plain question every frame: is there a playable level running, and is
/// that level new to the roulette?
///
/// Once a new level is seen, the configured start delay is counted down, and when it has run
/// out on that same level the director is told the round has started. Each level fires at
/// most once. Only the host (or single player) does this.
/// </summary>
internal sealed class RoundStartListener : MonoBehaviour
{
    private int _handledLevelId;
    private int _pendingLevelId;
    private float _fireAt = -1f;

    private void Update()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            _fireAt = -1f; // clients only ever follow the roulette over the network
            return;
        }

        int levelId = CurrentPlayableLevelId();

        if (levelId == 0)
        {
            _fireAt = -1f; // loading, the lobby, menus, shops and arena are not a round
            return;
        }

        // A different level seen while one is pending replaces it and restarts the delay.
        if (levelId != _handledLevelId && levelId != _pendingLevelId)
        {
            // first sight of this level: start the stopwatch once it is actually in play
            _pendingLevelId = levelId;
            // Time.time is scaled game time, so the delay is counted in game seconds.
            _fireAt = Time.time + RouletteConfig.Current.startDelaySeconds;
            return;
        }

        if (_fireAt > 0f && levelId == _pendingLevelId && Time.time >= _fireAt)
        {
            _fireAt = -1f;
            // The level is marked handled before the call, so even a repeated frame cannot fire it
            // twice.
            _handledLevelId = levelId;
            _pendingLevelId = 0;
            // Instance is null until a director has woken.
            RouletteDirector.Instance?.OnRoundStarted();
        }
    }

    /// <summary>
    /// Nonzero only when gameplay is running on a real, generated level.
    /// </summary>
    internal static int CurrentPlayableLevelId()
    {
        if (!SemiFunc.RunIsLevel() || SemiFunc.RunIsArena() || SemiFunc.RunIsShop() || SemiFunc.RunIsTutorial())
        {
            return 0;
        }

        LevelGenerator generator = LevelGenerator.Instance;
        if (generator == null || !generator.Generated)
        {
            return 0;
        }

        // The game state says whether gameplay is actually running.
        GameDirector director = GameDirector.instance;
        if (director == null || director.currentState != GameDirector.gameState.Main)
        {
            return 0;
        }

        // The generator's instance id is unique while it exists, and a new level gets a new id.
        return generator.GetInstanceID();
    }
}
