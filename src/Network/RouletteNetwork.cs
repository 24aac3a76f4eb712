using ExitGames.Client.Photon;
using MonsterRoulette.Core;
using MonsterRoulette.UI;
using Photon.Realtime;
using REPOLib.Modules;

namespace MonsterRoulette.Network
{
    internal static class RouletteNetwork
    {
        static NetworkedEvent _startEvent;

        public static void Register()
        {
            // Every player needs the same event name to receive it. The host skips its own copy
            // because Broadcast has already played it.
            _startEvent = new NetworkedEvent("MonsterRoulette_Start_v3", e =>
            {
                // the host already played it locally when it started the event
                if (SemiFunc.IsMasterClientOrSingleplayer()) return;
                if (RouletteEvent.TryFromPayload(e.CustomData, out var evt))
                    RouletteUI.Instance?.Play(evt);
                else
                    Plugin.Log.LogWarning("Received invalid roulette event.");
            });
        }

        public static void Broadcast(RouletteEvent evt)
        {
            // the host plays it straight away, then sends it to the others
            RouletteUI.Instance?.Play(evt);
            // Offline, the local play is all there is. Online, only the others are targeted, and
            // reliable sending keeps the spin from being dropped.
            if (!NetTime.IsOnline) return;
            _startEvent.RaiseEvent(evt.ToPayload(),
                new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                SendOptions.SendReliable);
        }
    }
}
