using Photon.Pun;
using UnityEngine;

namespace MonsterRoulette.Core;

/// <summary>
/// One clock that every client in the room agrees on. Single player uses plain Unity time.
/// </summary>
internal static class NetTime
{
    /// <summary>
    /// Both must hold. Otherwise Now falls back to the local Unity clock.
    /// </summary>
    public static bool IsOnline => SemiFunc.IsMultiplayer() && PhotonNetwork.InRoom;

    /// <summary>Seconds. Photon's shared clock online, Unity's own clock offline.</summary>
    public static double Now => IsOnline ? PhotonNetwork.Time : Time.realtimeSinceStartupAsDouble;
}
