/*
 * Spawns a group of one enemy type for a roulette round, as a coroutine that spreads the spawns
 * out over time. SpawnGroup gets level points from PickSpawnPoints and cycles through them when
 * there are fewer points than copies. It can stop each spawned EnemyParent from despawning, and at
 * the end it can send the director to investigate one player's position. PlayerPositions feeds
 * both the distance test and that alert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MonsterRoulette.Config;
using REPOLib.Modules;
using UnityEngine;

namespace MonsterRoulette.Spawning
{
    internal static class MonsterSpawner
    {
        /// <summary>
        /// Spawns <paramref name="count"/> copies of <paramref name="setup"/> at well spread level points,
        /// staggered a little so the level is not flooded all at once.
        /// </summary>
        public static IEnumerator SpawnGroup(EnemySetup setup, int count, RouletteSettings s)
        {
            // Only the master client or a singleplayer game spawns; on clients, or with no setup,
            // the coroutine ends at once.
            if (!SemiFunc.IsMasterClientOrSingleplayer() || !setup) yield break;

            var points = PickSpawnPoints(count, s.minSpawnDistanceFromPlayers);
            if (points.Count == 0)
            {
                Plugin.Log.LogWarning("Monster Roulette: no spawn points found in this level.");
                yield break;
            }

            int spawned = 0;
            for (int i = 0; i < count; i++)
            {
                // When there are fewer points than copies, the points wrap around: with count 5
                // and 3 points the copies go to points 0, 1, 2, 0, 1.
                var point = points[i % points.Count];
                try
                {
                    var parents = Enemies.SpawnEnemy(setup, point, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), false);
                    // A copy counts as spawned only when the call returned at least one
                    // EnemyParent; an exception is logged and the loop goes on to the next copy.
                    if (parents != null && parents.Count > 0)
                    {
                        spawned++;
                        if (s.keepMonstersSpawned)
                            foreach (var p in parents) KeepSpawned(p);
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Monster Roulette: spawning {setup.name} failed: {e.Message}");
                }
                // The wait follows every attempt, failed ones too; a delay of zero or less spawns
                // the whole group in one frame.
                if (s.delayBetweenSpawns > 0f)
                    yield return new WaitForSeconds(s.delayBetweenSpawns);
            }
            Plugin.Log.LogInfo($"Monster Roulette: spawned {spawned}/{count}x {setup.name}");

            // a loud entrance: wake the rest of the level up
            if (s.alertMonstersToPlayers && EnemyDirector.instance != null)
            {
                var alive = PlayerPositions();
                if (alive.Count > 0)
                    EnemyDirector.instance.SetInvestigate(alive[UnityEngine.Random.Range(0, alive.Count)], 30f, false);
            }
        }

        static void KeepSpawned(EnemyParent p)
        {
            // enemies despawn after SpawnedTimeMax seconds by default; roulette monsters stay
            if (!p) return;
            p.SpawnedTimeMin = 999999f;
            p.SpawnedTimeMax = 999999f;
            p.SpawnedTimer = 999999f;
        }

        /// <summary>Prefers level points far from the players, otherwise the farthest ones.</summary>
        static List<Vector3> PickSpawnPoints(int count, float minDistance)
        {
            var result = new List<Vector3>();
            var gen = LevelGenerator.Instance;
            if (gen == null || gen.LevelPathPoints == null) return result;

            var players = PlayerPositions();
            var far = new List<Vector3>();
            var near = new List<(Vector3 p, float d)>();
            foreach (var point in gen.LevelPathPoints)
            {
                if (!point || point.Truck) continue;
                var pos = point.transform.position;
                // With no players, d stays at float.MaxValue, so every point passes the distance
                // test.
                float d = float.MaxValue;
                foreach (var pl in players) d = Mathf.Min(d, Vector3.Distance(pl, pos));
                near.Add((pos, d));
                if (d >= minDistance) far.Add(pos);
            }
            if (far.Count > 0)
            {
                // Shuffling and then taking the first count points gives a random subset with no
                // repeats.
                Shuffle(far);
                result.AddRange(far.GetRange(0, Mathf.Min(count, far.Count)));
            }
            else
            {
                // No point is far enough, so the points are sorted by distance, largest first, and
                // the count farthest are taken: distances 12, 30 and 7 with count 2 give the
                // points at 30 and 12.
                near.Sort((a, b) => b.d.CompareTo(a.d));
                for (int i = 0; i < Mathf.Min(count, near.Count); i++) result.Add(near[i].p);
            }
            return result;
        }

        static List<Vector3> PlayerPositions()
        {
            var list = new List<Vector3>();
            var dir = GameDirector.instance;
            if (dir == null || dir.PlayerList == null) return list;
            foreach (var a in dir.PlayerList)
                if (a != null) list.Add(a.transform.position);
            return list;
        }

        /// <summary>
        /// Fisher–Yates shuffle: each position, from the end down, swaps with a random index at or
        /// below it, because the int upper bound of Random.Range is exclusive.
        /// </summary>
        static void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
