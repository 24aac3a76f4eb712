// Stand-in for the Photon networking library (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon): no
// server; a raised event is kept with its receivers, and the host program hands received events in.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public sealed class EventData
    {
        public byte Code;
        public object CustomData;
    }

    public struct SendOptions
    {
        public bool Reliability;

        public static SendOptions SendReliable => new SendOptions { Reliability = true };
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup
    {
        Others = 0,
    }

    public sealed class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        /// <summary>Every event raised, with its receivers and whether it was sent reliably.</summary>
        public static readonly List<(EventData Event, ReceiverGroup Receivers, bool Reliable)> Sent =
            new List<(EventData, ReceiverGroup, bool)>();

        /// <summary>Raised for each event that arrives from the room.</summary>
        public static event Action<EventData> EventReceived;

        public static bool InRoom { get; set; }

        /// <summary>The room's shared clock; every process here runs on the engine's clock.</summary>
        public static double Time => UnityEngine.Time.realtimeSinceStartupAsDouble;

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options, SendOptions sendOptions)
        {
            Sent.Add((new EventData { Code = eventCode, CustomData = eventContent }, options.Receivers, sendOptions.Reliability));
            Console.WriteLine($"[Photon] event {eventCode} sent to {options.Receivers}{(sendOptions.Reliability ? ", reliable" : "")}");
            return true;
        }

        /// <summary>Hands an event to this client as its network does on receipt.</summary>
        public static void Receive(EventData e) => EventReceived?.Invoke(e);
    }
}
