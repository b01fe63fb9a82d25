/*
 * On the server only, this waits five frames and then spawns targetTankCount NPC tanks. Each tank
 * starts at a random idle point of tankArea and uses randomly picked settings. Each destroyed tank
 * is replaced after respawnDelay seconds, which keeps the count steady. Clients spawn nothing
 * here.
 */
using System.Collections;
using UnityEngine;

using Game.TankComponents;

using Utilities.Networking;
using Utilities.Singletons;

namespace Game
{
	public class NPCTankSpawner : MonoBehaviour
	{
		public NPCTankArea tankArea;
		public NPCTank tankPrefab;
		public TankComponents.Settings.NPCTank[] tankSettings;
		public int targetTankCount = 0;
		public float respawnDelay = 0.0f;

		protected IEnumerator Start()
		{
			for (int i = 0; i < 5; i++)
				yield return 0;

			if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
			{
				for (int i = 0; i < targetTankCount; i++)
				{
					SpawnNPCTank();
				}
			}
		}

		protected void SpawnNPCTank()
		{
			Vector2 spawnPosition = tankArea.GetRandomIdlePoint();
			NPCTank tank = NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(tankPrefab, null, spawnPosition) as NPCTank;
			// Random.Range with int arguments excludes its upper bound, so the index falls in 0 to
			// Length-1. An empty tankSettings array makes this indexing throw.
			tank.Spawn(tankSettings[Random.Range(0, tankSettings.Length)], tankArea);
			tank.onDestroyed += OnTankDestroyed;
		}

		protected void OnTankDestroyed(Tank tank)
		{
			// Unsubscribing first means each destroyed tank starts exactly one delayed
			// replacement.
			tank.onDestroyed -= OnTankDestroyed;
			StartCoroutine(DelayedSpawnTank());
		}

		protected IEnumerator DelayedSpawnTank()
		{
			yield return new WaitForSeconds(respawnDelay);
			SpawnNPCTank();
		}
	}
}
