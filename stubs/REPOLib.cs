// Stand-in for the REPOLib modding library (REPOLib.Modules): chat command registration, named network
// events carried by the Photon stand-in, and modded enemies that spawn by instantiating their prefabs.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace REPOLib.Modules
{
    public static class Commands
    {
        public static void RegisterCommand(DebugCommandHandler.ChatCommand command) => DebugCommandHandler.Register(command);
    }

    /// <summary>An event with a name that every player registers; the name fixes its event code.</summary>
    public sealed class NetworkedEvent
    {
        private static readonly List<string> Names = new List<string>();
        private readonly byte _code;

        public NetworkedEvent(string name, Action<EventData> eventAction)
        {
            if (!Names.Contains(name)) Names.Add(name);
            _code = (byte)Names.IndexOf(name);
            PhotonNetwork.EventReceived += e =>
            {
                if (e.Code == _code) eventAction(e);
            };
        }

        public void RaiseEvent(object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions) =>
            PhotonNetwork.RaiseEvent(_code, eventContent, raiseEventOptions, sendOptions);
    }

    public static class Enemies
    {
        private static readonly List<EnemySetup> Registered = new List<EnemySetup>();

        /// <summary>Every enemy spawned through SpawnEnemy.</summary>
        public static readonly List<EnemyParent> Spawned = new List<EnemyParent>();

        public static IReadOnlyList<EnemySetup> RegisteredEnemies => Registered;

        public static void RegisterEnemy(EnemySetup setup) => Registered.Add(setup);

        /// <summary>Instantiates each valid prefab of the setup at the place, active, and returns their parents.</summary>
        public static List<EnemyParent> SpawnEnemy(EnemySetup setup, Vector3 position, Quaternion rotation, bool spawnDespawned)
        {
            var parents = new List<EnemyParent>();
            foreach (PrefabRef prefab in setup.spawnObjects)
            {
                if (prefab == null || !prefab.IsValid()) continue;
                GameObject go = UnityEngine.Object.Instantiate(prefab.Prefab, null);
                go.transform.position = position;
                go.transform.rotation = rotation;
                go.SetActive(true);
                EnemyParent parent = go.GetComponentInChildren<EnemyParent>(true);
                if (parent == null) continue;
                parents.Add(parent);
                Spawned.Add(parent);
                Console.WriteLine($"[Game] {parent.enemyName} spawned at {position}");
            }
            return parents;
        }
    }
}
