/*
 * Picks respawn locations from the scene's SpawnPoint objects. OnNetworkWorldCreated gathers all
 * of them and rebuilds the active list whenever Redzone or BattleRoyale report that spawn points
 * changed. A point is active when it is inside the red zone and BattleRoyale accepts it.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;

namespace Game
{
    public class SpawnPoint : NetworkWorldAlwaysVisibleMonoBehaviour, ISpectateTarget, NetworkWorldId.INetworkWorldObject
    {
        private static SpawnPoint[] _spawnPoints;
        private static List<SpawnPoint> _activeSpawnPoints;

        /// <summary>
        /// Position of this point in the active list; it is valid only while unavailable is false.
        /// </summary>
        protected int _index;

        public static void OnNetworkWorldCreated()
        {
            _spawnPoints = FindObjectsOfType<SpawnPoint>();
            _activeSpawnPoints = new List<SpawnPoint>(_spawnPoints.Length);

            Redzone.onSpawnPointsChanged += PopulateActiveSpawnPoints;
            BattleRoyale.onSpawnPointsChanged += PopulateActiveSpawnPoints;
            PopulateActiveSpawnPoints();
        }

        public static void OnNetworkWorldDestroyed()
        {
            _spawnPoints = null;
            Redzone.onSpawnPointsChanged -= PopulateActiveSpawnPoints;
            BattleRoyale.onSpawnPointsChanged -= PopulateActiveSpawnPoints;
        }

        /// <summary>
        /// A missing or unavailable current point allows any active point, which needs at least one
        /// active point. Otherwise the current point is excluded unless it is the only one.
        /// </summary>
        public static SpawnPoint GetRandomSpawnPoint(SpawnPoint currentSpawnPoint)
        {
            if (currentSpawnPoint == null || currentSpawnPoint.unavailable)
            {
                return _activeSpawnPoints[UnityEngine.Random.Range(0, _activeSpawnPoints.Count)];
            }

            if (_activeSpawnPoints.Count == 1)
            {
                return currentSpawnPoint;
            }

            // Draws from one fewer slot and shifts past the current index. With 4 active points
            // and current index 1, Range(0, 3) yields 0 to 2, and 1 and 2 become 2 and 3, so index
            // 1 never comes back.
            int index = UnityEngine.Random.Range(0, _activeSpawnPoints.Count - 1);
            if (index >= currentSpawnPoint._index)
            {
                index++;
            }

            return _activeSpawnPoints[index];
        }

        private static void PopulateActiveSpawnPoints()
        {
            // Reindexes from scratch, so an _index taken from an earlier pass is replaced.
            _activeSpawnPoints.Clear();
            for (int i = 0; i < _spawnPoints.Length; ++i)
            {
                if (Redzone.ContainsSpawnPoint(_spawnPoints[i]) && BattleRoyale.SpawnPointValid(_spawnPoints[i]))
                {
                    _spawnPoints[i]._index = _activeSpawnPoints.Count;
                    _activeSpawnPoints.Add(_spawnPoints[i]);
                    _spawnPoints[i].unavailable = false;
                }
                else
                {
                    _spawnPoints[i].unavailable = true;
                }
            }
        }

        public Transform transform { get; protected set; }

        public bool unavailable { get; protected set; }
        public bool delayChange { get { return false; } }

        protected override void Awake()
        {
            base.Awake();

            transform = GetComponent<Transform>();
        }

        public bool IsValidSpawnPointForPlayer(TankPlayer player)
        {
            return true;
        }

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
        }
    }
}
