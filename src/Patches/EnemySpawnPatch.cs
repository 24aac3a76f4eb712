using HarmonyLib;
using MonsterRoulette.Config;
using MonsterRoulette.Events;

namespace MonsterRoulette.Patches
{
    /// <summary>
    /// Lets the roulette drive enemy spawning. When this level is a roulette
    /// round and the config asks for it, the director's normal roster is
    /// turned off so only roulette monsters show up.
    /// </summary>
    [HarmonyPatch(typeof(EnemyDirector), "AmountSetup")]
    internal static class EnemySpawnPatch
    {
        /// <summary>
        /// Runs after AmountSetup has computed the roster size. Zeroing it there leaves the
        /// director nothing of its own to spawn. Clients return early because the host alone spawns
        /// enemies.
        /// </summary>
        static void Postfix(ref int ___totalAmount)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (!RouletteDirector.DecideForThisLevel()) return;
            if (!RouletteConfig.Current.onlyRouletteMonsters) return;

            Plugin.Log.LogInfo($"MonsterRoulette: roulette round, skipping {___totalAmount} normal enemy spawns.");
            ___totalAmount = 0;
        }
    }
}
