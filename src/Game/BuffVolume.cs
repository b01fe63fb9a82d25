/*
 * Applies the configured tank buff to each tank inside the volume and removes it once the tank is
 * no longer touching. All volumes in the scene are gathered into a static array when the network
 * world is created. That array is ticked through UpdateBuffVolumes, which dereferences it without
 * a null check, so it only works between OnNetworkWorldCreated and OnNetworkWorldDestroyed. Each
 * update adds buffs for newly seen tanks, then walks the buffed players to strip and forget any
 * that left.
 */
using Game.TankComponents;
using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	public class BuffVolume : StaticTriggerableVolume
	{
		// Member Fields
		[Header ("Buff Settings")]
		public TankBuff buff;

		protected FiniteList<TankPlayer.TankPlayerReference> _players;
		protected Dictionary<TankPlayer.TankPlayerReference, TankBuffManager.ActiveTankBuff> _buffReferences;
		protected HashSet<TankPlayer.TankPlayerReference> _touchingPlayers;

		// Static Fields
		private static BuffVolume[] _buffVolumes;

		// Static Methods
		public static void OnNetworkWorldCreated()
		{
			_buffVolumes = FindObjectsOfType<BuffVolume>();
		}

		public static void OnNetworkWorldDestroyed()
		{
			_buffVolumes = null;
		}

		public static void UpdateBuffVolumes()
		{
			for (int b = 0; b < _buffVolumes.Length; b++)
				_buffVolumes[b].UpdateBuffVolume();
		}

		// Unity Messages
		protected override void Awake()
		{
			base.Awake();

			// Both collections compare keys with TankPlayerIdComparer instead of default equality,
			// so lookups for one player match across separate reference instances.
			_buffReferences = new Dictionary<TankPlayer.TankPlayerReference, TankBuffManager.ActiveTankBuff>(new TankPlayerIdComparer());
			_touchingPlayers = new HashSet<TankPlayer.TankPlayerReference>(new TankPlayerIdComparer());
		}

		protected void Start()
		{
			_players = new FiniteList<TankPlayer.TankPlayerReference>(100);
		}

		// Member Methods
		protected void UpdateBuffVolume()
		{
			base.UpdateStaticTriggerableVolume();

			_touchingPlayers.Clear();

			// Cycle Through Tanks In Range
			for (int t = 0; t < _tankTrigger.tanks.Count; ++t)
			{
				TankPlayer.TankPlayerReference tank = _tankTrigger.tanks[t].player;

				// A tank that already has an entry keeps its existing buff, so staying in the
				// volume never stacks a new buff each update.
				if (!_buffReferences.ContainsKey(tank))
				{
					// If Not Already Buffed, Start Buff
					_buffReferences.Add(tank, tank.tank.AddBuff(buff, TankPlayer.TankPlayerReference.nullReference, false));
					_players.Add(tank);
				}

				_touchingPlayers.Add(_tankTrigger.tanks[t].player);
			}
			
			// This pass compacts _players in place: each kept entry shifts left by the number
			// removed so far. For example, [A,B,C] with B gone becomes [A,C,C], and Truncate(1)
			// then trims the stale tail.
			int removed = 0;

			for (int x = 0; x < _players.Count; ++x)
			{
				if (!_touchingPlayers.Contains(_players[x]))
				{
					// The player's tank may already be gone, but the dictionary entry is still
					// dropped so the player can be buffed again later.
					if (_players[x].tank != null)
						_players[x].tank.RemoveBuff(_buffReferences[_players[x]]);

					removed++;

					_buffReferences.Remove(_players[x]);
				}
				else
					_players[x - removed] = _players[x];
			}

			if (removed > 0)
				_players.Truncate(removed);
		}
	}
}
