/*
 * Plugin entry point that BepInEx runs once on load. It sets the shared logger, loads settings and
 * registers networking, then applies every Harmony patch in this assembly. It then attaches the
 * roulette's audio, UI, director and round-start components to one persistent hidden object and
 * registers the '/roulette' chat command.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using MonsterRoulette.Config;
using MonsterRoulette.Events;
using MonsterRoulette.Network;
using MonsterRoulette.UI;
using REPOLib.Modules;
using UnityEngine;

namespace MonsterRoulette
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "ValneBex.MonsterRoulette";
        public const string PluginName = "MonsterRoulette";
        public const string PluginVersion = "3.0.0";

        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            // Assigned first so every later step, and other classes such as PortraitCache, can log
            // through Plugin.Log.
            Log = Logger;
            RouletteConfig.Init(Config);
            RouletteNetwork.Register();

            new Harmony(PluginGuid).PatchAll(typeof(Plugin).Assembly);

            // "do not destroy" holders for our components
            var holder = new GameObject(PluginName);
            // Keeps the holder, and with it all four components, alive across scene loads.
            DontDestroyOnLoad(holder);
            holder.hideFlags = HideFlags.HideAndDontSave;
            holder.AddComponent<RouletteAudio>();
            holder.AddComponent<RouletteUI>();
            holder.AddComponent<RouletteDirector>();
            holder.AddComponent<RoundStartListener>();

            // '/roulette' chat command to kick off a new roulette round, host only.
            Commands.RegisterCommand(
                new DebugCommandHandler.ChatCommand(
                    "roulette",
                    "Start the Monster Roulette now (host only). '/roulette portraits' saves all monster portraits as PNG.",
                    (isConsole, args) =>
                    {
                        // Only a first argument of 'portraits', in any letter case, exports
                        // images; no arguments or any other argument starts a round.
                        if (args != null && args.Length > 0 && args[0].ToLowerInvariant() == "portraits")
                        {
                            // The folder is discarded; the message names the same path that
                            // ExportAll builds under the BepInEx root.
                            int count = PortraitCache.ExportAll(out _);
                            SemiFunc.UIFocusText(
                                $"Saved {count} portraits to BepInEx/MonsterRoulette/portraits",
                                Color.white, Color.green, 4f);
                            return;
                        }
                        // Null-conditional, so nothing happens if no director instance is set yet.
                        RouletteDirector.Instance?.TryStartManual();
                    },
                    null,
                    () => true,
                    false));

            Log.LogInfo($"{PluginName} {PluginVersion} loaded. Config: {RouletteConfig.FilePath}");
        }
    }
}
