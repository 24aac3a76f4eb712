using System.Collections.Generic;

namespace MonsterRoulette.Config
{
    /// <summary>
    /// Plain public fields, read through RouletteConfig.Current after each reload.
    /// </summary>
    public class RouletteSettings
    {
        /// <summary>
        /// Compared with &gt;= against levels completed, so 0 allows the very first level.
        /// </summary>
        public int minLevelsCompleted;
        // How many monster slots go on the monster wheel; 0 or less means every monster.
        public int maxWheelSegments;
        public bool addModdedEnemies;
        // THE TRIGGER
        // Enabled is the switch itself. Chance is rolled once per level, the moment the level
        // is generated and the match is in play.
        public bool enabled = true;
        /// <summary>
        /// This is compared with Random.Range(0, 100): 0 never fires, and 100 or more always fires.
        /// </summary>
        public int triggerChancePercent = 100;
        /// <summary>
        /// Counted in scaled game time from the first frame the level is playable.
        /// </summary>
        public float startDelaySeconds = 8f;

        // THE GAME
        // The monster wheel spins first, then the count wheel.
        //  - min/maxCount: the range the count is rolled from.
        public int minCount = 1;
        /// <summary>
        /// Inclusive. The roll passes maxCount + 1 as its exclusive bound.
        /// </summary>
        public int maxCount = 15;
        // More laps before a wheel settles.
        public int extraTurns = 4;

        // THE TABLE, in seconds
        // The whole timeline is enforced on every client, so the longer the wheels spin the
        // longer the players wait before the spawn.
        public float introSeconds = 1.5f;
        public float monsterSpinSeconds = 5f;
        public float countSpinSeconds = 4f;
        public float revealHoldSeconds = 1.5f;
        public float countdownSeconds = 3f;

        // MEGA AND EXTREME (each one 1 in N)
        // Mega rolls two different monsters at once, drawn from monsters of at least
        // megaChallengeMinTier; lower tiers are tried when no pair is found there.
        // Extreme rolls the count from the top quarter of min/maxCount.
        public bool enableMegaChallenges = true;
        /// <summary>
        /// 1 in N per roulette: 15 gives about 6.7%, and 1 fires every time.
        /// </summary>
        public int megaChallengeRarity = 15;
        public int extremeCountRarity = 10;
        /// <summary>
        /// Tiers are tried from this value down to 1. Below 1, Mega never happens.
        /// </summary>
        public int megaChallengeMinTier = 3;

        // THE WHEEL
        // The roulette picks the monster first (weighted below), then this wheel is just for
        // show so everybody watches the same slot machine.
        public List<MonsterEntry> monsters = new List<MonsterEntry>();

        public float uiScale = 1.0f;

        // SPAWNING
        // - minSpawnDistanceFromPlayers: minimum distance between a spawn point and the players.
        // - delayBetweenSpawns: pause between individual monsters in a group.
        // - alertMonstersToPlayers: spawned monsters are made aware of the players.
        // - useAllEnemiesWhenListEmpty: with an empty monster list, every enemy is used.
        // - onlyRouletteMonsters: keep the round to roulette monsters only.
        // - keepMonstersSpawned: spawned monsters are kept from despawning.
        public float minSpawnDistanceFromPlayers = 18f;
        public float delayBetweenSpawns = 0.35f;
        public bool alertMonstersToPlayers = true;
        public bool useAllEnemiesWhenListEmpty = true;
        public bool onlyRouletteMonsters = true;
        public bool keepMonstersSpawned = true;

        // Local sound volume.
        public float soundVolume = 0.35f;
    }
}
