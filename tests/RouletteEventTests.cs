/*
 * Checks RouletteEvent, the record the host builds and every client replays. The checks cover its
 * object-array payload, the times derived from RouletteSettings, and the WheelRenderer angles that
 * must stop each wheel on the chosen segment. Sample sets every field to a non-default value, so a
 * field the payload drops shows up in the round trip.
 */
using MonsterRoulette.Config;
using MonsterRoulette.Core;
using MonsterRoulette.UI;
using Xunit;

namespace MonsterRoulette.Tests;

/// <summary>The event every client plays: its payload, its time table, and where its wheels stop.</summary>
public class RouletteEventTests
{
    private static RouletteEvent Sample()
    {
        RouletteEvent e = RouletteEvent.FromSettings(new RouletteSettings { minCount = 2, maxCount = 9 }, 7);
        e.MonsterLabels = new[] { "Brute", "Ghoul", "Wraith" };
        e.MonsterIndex = 2;
        e.MonsterIndex2 = 0;
        e.Mega = true;
        e.Extreme = true;
        e.Count = 8;
        e.StartTime = 12.5;
        e.JitterA = 0.1f;
        e.JitterB = -0.2f;
        e.JitterCount = 0.3f;
        return e;
    }

    [Fact]
    public void PayloadRoundTripKeepsEveryField()
    {
        RouletteEvent sent = Sample();
        Assert.True(RouletteEvent.TryFromPayload(sent.ToPayload(), out RouletteEvent received));
        Assert.Equivalent(sent, received, strict: true);
        // Label index 2 is Wraith and index 0 is Brute, and both carry the count 8.
        Assert.Equal("8x WRAITH + 8x BRUTE", received.ResultText);
    }

    [Fact]
    public void BrokenPayloadsAreRefused()
    {
        object[] Payload(int index, object value)
        {
            object[] p = Sample().ToPayload();
            p[index] = value;
            return p;
        }

        // Each refused copy breaks a single entry of a valid payload: too few entries, a wrong
        // type, an out-of-range number or an empty label array. A refusal leaves the out value
        // null.
        Assert.False(RouletteEvent.TryFromPayload(Sample().ToPayload()[..18], out RouletteEvent e));
        Assert.Null(e);
        Assert.False(RouletteEvent.TryFromPayload("not an event", out _));
        Assert.False(RouletteEvent.TryFromPayload(Payload(10, 1.5), out e));
        Assert.Null(e);
        Assert.False(RouletteEvent.TryFromPayload(Payload(2, 3), out _));
        Assert.False(RouletteEvent.TryFromPayload(Payload(3, -1), out _));
        Assert.False(RouletteEvent.TryFromPayload(Payload(1, new string[0]), out _));
        // Setting entry 4 to false still parses, and the event then has no second monster name.
        Assert.True(RouletteEvent.TryFromPayload(Payload(4, false), out e));
        Assert.Null(e.MonsterName2);
    }

    [Fact]
    public void TimeTableAddsUpFromTheSettings()
    {
        RouletteEvent e = RouletteEvent.FromSettings(new RouletteSettings(), 1);
        // Default settings put the spawn at 15.5 s and the end 0.6 s later, at 16.1 s. A mega
        // event moves the spawn to 16.1 s, and the count wheel starts at 7.6 s.
        Assert.Equal(15.5f, e.SpawnAt, 3);
        Assert.Equal(16.1f, e.End, 3);
        e.Mega = true;
        Assert.Equal(16.1f, e.SpawnAt, 3);
        Assert.Equal(7.6f, e.CountSpinStart, 3);
    }

    [Fact]
    public void WheelsStopWithTheChosenSegmentUnderThePointer()
    {
        foreach (int segments in new[] { 3, 7, 15, 32 })
        foreach (float jitter in new[] { -0.4f, 0f, 0.39f })
        foreach (int turns in new[] { 0, 5 })
            for (int index = 0; index < segments; index++)
            {
                float final = WheelRenderer.FinalAngle(index, segments, turns, jitter);
                // For every segment count, jitter and number of turns, the pointer must land on
                // the chosen index.
                Assert.Equal(index, WheelRenderer.SegmentAtPointer(final, segments));
                // The spin eases out onto the final angle and settles there after the backlash.
                Assert.Equal(final, WheelRenderer.Angle(10f, 1f, 5f, final, segments, out float speed));
                Assert.Equal(0f, speed);
                // While still spinning, the angle stays between 0 and the final angle and the
                // speed is above zero.
                Assert.InRange(WheelRenderer.Angle(3f, 1f, 5f, final, segments, out speed), 0f, final);
                Assert.True(speed > 0f);
            }
    }
}
