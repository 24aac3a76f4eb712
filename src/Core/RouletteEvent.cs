using MonsterRoulette.Config;

namespace MonsterRoulette.Core;

/// <summary>
/// One roulette pull: the segments on the wheel, the dice and the exact time table.
///
/// Everything that decides a result is rolled by the host and sent as-is, and every timestamp
/// below is relative to <see cref="StartTime"/> on Photon's shared clock. Identical numbers on
/// every client, nothing depends on machine speed.
/// </summary>
internal sealed class RouletteEvent
{
    /// <summary>Gap between the two reels when something double is being rolled.</summary>
    public const float SecondReelDelay = 0.6f;

    /// <summary>Breath between the reels and the count wheel: the eye needs to land first.</summary>
    public const float GapBeforeCount = 0.5f;

    /// <summary>Time after the spawn until the event is over.</summary>
    public const float FadeOut = 0.6f;

    /// <summary>
    /// This increments per director, so it is the host's running number for the session.
    /// </summary>
    public int EventId;

    // Segment labels in wheel order. The index is the chosen monster on every client.
    public string[] MonsterLabels;
    /// <summary>
    /// This indexes MonsterLabels, so it is a reel position and not a config position.
    /// </summary>
    public int MonsterIndex;

    // Two at once, only ever when the roll says MEGA. Always two DIFFERENT monsters.
    public bool Mega;
    /// <summary>
    /// -1 whenever Mega is false.
    /// </summary>
    public int MonsterIndex2 = -1;

    // Count wheel: CountMin..CountMax. An Extreme roll lands in the top quarter of that range.
    public bool Extreme;
    public int CountMin;
    public int CountMax;
    /// <summary>
    /// With Mega, Count applies to each monster, giving 2 × Count in total.
    /// </summary>
    public int Count;

    // Stop offsets for each reel, rolled by the host, same on every client.
    public float JitterA;
    public float JitterB;
    public float JitterCount;

    // Animation table in seconds.
    public int ExtraTurns;
    public float Intro;
    public float MonsterSpin;
    public float CountSpin;
    public float Hold;
    public float Countdown;

    /// <summary>
    /// This is on the NetTime clock. All offsets below add to it.
    /// </summary>
    public double StartTime;

    public float MonsterSpinStart => Intro;
    public float MonsterAEnd => Intro + MonsterSpin;
    public float MonsterBEnd => MonsterAEnd + SecondReelDelay;
    /// <summary>
    /// The second reel lengthens the timeline only on Mega.
    /// </summary>
    public float MonsterSpinEnd => Mega ? MonsterBEnd : MonsterAEnd;
    public float CountSpinStart => MonsterSpinEnd + GapBeforeCount;
    public float CountSpinEnd => CountSpinStart + CountSpin;
    public float CountdownStart => CountSpinEnd + Hold;
    /// <summary>
    /// Defaults: 1.5 + 5 = 6.5, +0.5 = 7, +4 = 11, +1.5 = 12.5, +3 = 15.5 s. A Mega roll gives 16.1
    /// s.
    /// </summary>
    public float SpawnAt => CountdownStart + Countdown;
    public float End => SpawnAt + FadeOut;

    /// <summary>A Mega or Extreme roll.</summary>
    public bool IsSpecial => Mega || Extreme;

    public string MonsterName => MonsterLabels[MonsterIndex];
    public string MonsterName2 => Mega && MonsterIndex2 >= 0 ? MonsterLabels[MonsterIndex2] : null;

    /// <summary>How many counts the second wheel can land on.</summary>
    public int CountSegments => CountMax - CountMin + 1;

    /// <summary>Win line the reveal panel shows when the count lands.</summary>
    public string ResultText => Mega
        ? $"{Count}x {MonsterName.ToUpperInvariant()} + {Count}x {MonsterName2.ToUpperInvariant()}"
        : $"{Count}x {MonsterName.ToUpperInvariant()}";

    /// <summary>
    /// Only timing and the count range are copied. The caller fills in the rolled result fields.
    /// </summary>
    public static RouletteEvent FromSettings(RouletteSettings s, int id) => new RouletteEvent
    {
        EventId = id,
        ExtraTurns = s.extraTurns,
        Intro = s.introSeconds,
        MonsterSpin = s.monsterSpinSeconds,
        CountSpin = s.countSpinSeconds,
        Hold = s.revealHoldSeconds,
        Countdown = s.countdownSeconds,
        CountMin = s.minCount,
        CountMax = s.maxCount,
    };

    // Photon carries primitives and arrays, not custom classes.
    public object[] ToPayload() => new object[]
    {
        EventId, MonsterLabels, MonsterIndex, MonsterIndex2, Mega, Extreme, CountMin, CountMax,
        Count, ExtraTurns, Intro, MonsterSpin, CountSpin, Hold, Countdown, StartTime,
        JitterA, JitterB, JitterCount,
    };

    /// <summary>
    /// Entries are read by position and must match ToPayload's order of 19. A wrong type throws and
    /// is caught as a failure.
    /// </summary>
    public static bool TryFromPayload(object data, out RouletteEvent e)
    {
        e = null;
        if (data is not object[] p || p.Length < 19)
        {
            return false;
        }

        try
        {
            e = new RouletteEvent
            {
                EventId = (int)p[0],
                MonsterLabels = (string[])p[1],
                MonsterIndex = (int)p[2],
                MonsterIndex2 = (int)p[3],
                Mega = (bool)p[4],
                Extreme = (bool)p[5],
                CountMin = (int)p[6],
                CountMax = (int)p[7],
                Count = (int)p[8],
                ExtraTurns = (int)p[9],
                Intro = (float)p[10],
                MonsterSpin = (float)p[11],
                CountSpin = (float)p[12],
                Hold = (float)p[13],
                Countdown = (float)p[14],
                StartTime = (double)p[15],
                JitterA = (float)p[16],
                JitterB = (float)p[17],
                JitterCount = (float)p[18],
            };

            // Only labels and indices are checked, because those are what MonsterName
            // dereferences.
            bool valid = e.MonsterLabels is { Length: > 0 }
                && e.MonsterIndex >= 0 && e.MonsterIndex < e.MonsterLabels.Length;
            if (e.Mega)
            {
                valid &= e.MonsterIndex2 >= 0 && e.MonsterIndex2 < e.MonsterLabels.Length;
            }

            return valid;
        }
        catch
        {
            // A half-built event is never handed out.
            e = null;
            return false;
        }
    }
}
