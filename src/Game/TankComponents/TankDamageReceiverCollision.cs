/*
 * Decides whether a tank's collider can be damaged by a player by comparing the object's layer
 * with a layer picked from ownership and network role, and sorts players into owner, teammate or
 * enemy.
 */
using UnityEngine;

namespace Game.TankComponents
{
	public class TankDamageReceiverCollision : DamageReceiverCollision<Tank>
	{
		public bool isNPC = false;
		
		protected int localLayer;
		protected int remoteLayer;
		
		
		/// <summary>
		/// NPC receivers match against a different pair of layers than player tanks.
		/// </summary>
		protected void Awake()
		{
			if (isNPC)
			{
				localLayer = 26;
				remoteLayer = 25;
				return;
			}
			
			localLayer = 9;
			remoteLayer = 8;
		}
		
		
		public override bool CanBeDamagedByPlayer(TankPlayer.TankPlayerReference player)
		{
			int layerToMatch;
			// A locally owned player always matches the local layer; otherwise the server tests
			// the player's ownership, and a client tests the receiver's local ownership instead.
			if (IsPlayerLocalOwner(player))
				layerToMatch = localLayer;
			else if (Utilities.Singletons.SingletonMonoBehaviour<Utilities.Networking.NetworkTransportManager>.instance.isServer)
			{
				if (damageReceiver.IsOwner(player))
					layerToMatch = localLayer;
				else
					layerToMatch = remoteLayer;
			}
			else
			{
				if (damageReceiver.localOwner)
					layerToMatch = remoteLayer;
				else
					layerToMatch = localLayer;
			}
			
			// Damage is allowed only when the object sits on exactly the chosen layer.
			return !(layerToMatch != this.gameObject.layer);
		}
		
		
		public override DamageReceiverCollisionFlags GetCollisionFlags(TankPlayer.TankPlayerReference player)
		{
			// Owner is tested before teammate, so an owner never gets the teammate flag.
			if (damageReceiver.IsOwner(player))
				return DamageReceiverCollisionFlags.TankOwner;
			if (damageReceiver.IsTeammate(player))
				return DamageReceiverCollisionFlags.TankTeammate;
			return DamageReceiverCollisionFlags.TankEnemy;
		}
	}
}
