/*
 * Manages one player tank's ability across the network. It collects resources until the prefab's
 * cost is reached, then activates a pooled TankAbility parented to the tank. It ticks the ability
 * each frame in a coroutine until its duration runs out, then stops it. Local use sends a
 * UseAbilityMessage when this machine has authority, and stopping sends a StopAbilityMessage.
 * Remote machines mirror these messages unless they own the tank. Resource totals are kept only on
 * the authority and sent in UpdateAbilityResourcesMessage. Changing the prefab, or deactivating
 * the tank, resets resources and tears down any active ability.
 */
using System.Collections;
using UnityEngine;

using Utilities.Networking;

namespace Game.TankComponents
{
	public class TankAbilityManager
	{
		/// <summary>
		/// Each handler is keyed by the tank's id, so messages reach this manager only.
		/// </summary>
		protected NetworkWorldIdMessageHandlerDelayed<UseAbilityMessage>				_useAbilityMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<StopAbilityMessage>				_stopAbilityMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<UpdateAbilityResourcesMessage>	_updateAbilityResourcesMessageHandler;
		
		protected TankAbility															_abilityPrefab = null;
		protected Coroutine																_abilityTickCoroutine;
		/// <summary>
		/// Absolute Time.time at which the running ability ends. DelayedStopAbility sets it.
		/// </summary>
		protected float																	_abilityStopTime;
		protected int																	_currentResources = 0;
		
		public PlayerTank																tank						{ get; protected set; }
		public TankAbility																ability						{ get; protected set; }
		public TankAbility																abilityPrefab
		{
			get { return _abilityPrefab; }
			// Assigning the same prefab does nothing. A new prefab clears gathered resources and
			// deactivates any active ability.
			set
			{
				if(_abilityPrefab == value) return;
				
				_abilityPrefab = value;
				_currentResources = 0;
				
				if(ability != null) DeactivateAbility();
			}
		}
		
		/// <summary>
		/// Returns 0 with no prefab and 1 for a free ability. Otherwise it returns the share of the
		/// cost gathered, capped at 1, so 3 of 4 gives 0.75.
		/// </summary>
		public float																	normalizedResources
		{
			get
			{
				if(_abilityPrefab == null) return 0f;
				if(_abilityPrefab.cost == 0) return 1f;
				return Mathf.Min(((float)_currentResources)/((float)_abilityPrefab.cost), 1f);
			}
		}
		
		/// <summary>
		/// Returns 0 with no ability, with a duration of zero or less, or after the stop time. With
		/// a stop time of 10, a current time of 8.5 and a duration of 3, it returns 0.5.
		/// </summary>
		public float																	normalizeTimeRemaining
		{
			get
			{
				if(ability == null || ability.duration <= 0f || _abilityStopTime < Time.time) return 0f;
				return (_abilityStopTime - Time.time)/ability.duration;
			}
		}

		/// <summary>
		/// An ability is usable only when a prefab is set, no ability is active, and resources have
		/// reached its cost.
		/// </summary>
		public bool																		canUse												{ get { return _abilityPrefab != null && ability == null && !(_currentResources < _abilityPrefab.cost); } }
		
		
		public TankAbilityManager(PlayerTank tank)
		{
			this.tank = tank;
			
			// The three handlers route incoming messages to the matching On...MessageReceived
			// methods.
			_useAbilityMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UseAbilityMessage>(tank.id, OnUseAbilityMessageReceived);
			_stopAbilityMessageHandler = new NetworkWorldIdMessageHandlerDelayed<StopAbilityMessage>(tank.id, OnStopAbilityMessageReceived);
			_updateAbilityResourcesMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateAbilityResourcesMessage>(tank.id, OnUpdateAbilityResourcesMessageReceived);
		}
		
		
		public void UseAbility()
		{
			if(!canUse || tank.player == null) return;
			// Only the owner or the authority may start the ability. Other machines start it from
			// UseAbilityMessage.
			if(!tank.localOwner && !tank.localAuthority) return;
			
			ActivateAbility();
			
			// Only the authority sends UseAbilityMessage. Activation happens locally first, so an
			// owning client responds at once.
			if(tank.localAuthority) _useAbilityMessageHandler.QueueMessage();
			// A timed ability gets a tick coroutine. An instant ability, with a duration of zero
			// or less, is stopped right away after Use.
			if(ability.duration > 0f)
			{
				_abilityTickCoroutine = CoroutineHelper.StartCoroutineOnInstance(DelayedStopAbility());
			}
			else StopAbility();
		}
		
		
		/// <summary>
		/// Deactivates locally. On the authority it also sends StopAbilityMessage so other machines
		/// tear the ability down too.
		/// </summary>
		public void StopAbility()
		{
			DeactivateAbility();
			if(tank.localAuthority) _stopAbilityMessageHandler.QueueMessage();
		}
		
		
		public void OnGatherResources(int resources)
		{
			// Only the authority gathers resources. Gathering is ignored when no prefab is set,
			// the cost is already met, or an ability is running.
			if(!tank.localAuthority) return;
			if(_abilityPrefab == null || _currentResources >= _abilityPrefab.cost || ability != null) return;
			
			// The total is clamped to the cost. With a cost of 10, 8 gathered and 5 more, the
			// total becomes 10.
			_currentResources = Mathf.Min(_currentResources + resources, _abilityPrefab.cost);
			
			// The queued message is filled in after QueueMessage returns, and it carries the
			// clamped total.
			UpdateAbilityResourcesMessage message = _updateAbilityResourcesMessageHandler.QueueMessage();
			message.resources = _currentResources;
		}
		
		
		public void OnTankActivated()
		{
			_currentResources = 0;
		}
		
		
		public void OnTankDeactivated()
		{
			DeactivateAbility();
			_abilityPrefab = null;
			_currentResources = 0;
		}
		
		
		/// <summary>
		/// Only whether an ability is active is synced. Timing and resources are not part of this
		/// state.
		/// </summary>
		public void SerializeNetworkState(BitWriter writer)
		{
			writer.Write(ability != null);
		}
		
		
		public void DeserializeNetworkState(BitReader reader, TankPlayer.TankPlayerReference player)
		{
			// A late joiner that learns an ability is active gets a pooled instance parented to
			// the tank. Use is not called and no tick coroutine starts here.
			if(reader.ReadBool() && ability == null)
			{
				ability = TankAbility.GetAbility(_abilityPrefab);
				ParentAbility(tank.transform);
			}
		}
		
		
		protected void OnUseAbilityMessageReceived(UseAbilityMessage message, float timeSinceMessageReceived)
		{
			// The owner skips this message because UseAbility already activated the ability
			// locally.
			if(tank.localOwner) return;
			
			if(tank.player != null)
			{
				ActivateAbility();
				// Unlike UseAbility, a zero-duration ability is not stopped here. That is left to
				// the StopAbilityMessage that follows.
				if(ability.duration > 0f)
				{
					_abilityTickCoroutine = CoroutineHelper.StartCoroutineOnInstance(DelayedStopAbility());
				}
			}
		}
		
		
		protected void OnStopAbilityMessageReceived(StopAbilityMessage message, float timeSinceMessageReceived)
		{
			// The owner already deactivated the ability locally in StopAbility.
			if(tank.localOwner) return;
			
			if(tank.player != null)
			{
				DeactivateAbility();
			}
		}
		
		
		protected void OnUpdateAbilityResourcesMessageReceived(UpdateAbilityResourcesMessage message, float timeSinceMessageReceived)
		{
			// The authority's total overwrites the local value as it arrives.
			_currentResources = message.resources;
		}
		
		
		protected void ActivateAbility()
		{
			// Activating spends all gathered resources.
			_currentResources = 0;
			ability = TankAbility.GetAbility(_abilityPrefab);
			
			// The ability is parented to the tank at zero local offset before Use, so nodes see it
			// in place.
			ParentAbility(tank.transform);
			ability.Use(tank, tank.player);
		}
		
		
		protected void DeactivateAbility()
		{
			// Safe to call repeatedly. With no active ability it does nothing.
			if (ability == null)
				return;

			// The tick coroutine is ended first, so it cannot tick an instance that is back in the
			// pool.
			if (_abilityTickCoroutine != null)
			{
				CoroutineHelper.EndCoroutineOnInstance(_abilityTickCoroutine);
				_abilityTickCoroutine = null;
			}
			
			ability.recycler.DeactivateObject(ability);
			ability = null;
		}
		
		
		protected void ParentAbility(Transform transform)
		{
			ability.transform.SetParent(transform);
			ability.transform.localPosition = Vector3.zero;
			ability.transform.localRotation = Quaternion.identity;
		}
		
		
		/// <summary>
		/// The stop time is fixed when the coroutine starts. With a duration of 2 started at time
		/// 5, the stop time is 7, and a frame at 6.5 ticks with 0.5 remaining.
		/// </summary>
		protected IEnumerator DelayedStopAbility()
		{
			_abilityStopTime = Time.time + ability.duration;
			
			while (Time.time < _abilityStopTime)
			{
				// Waits a frame before each tick, so the first tick comes one frame after
				// activation.
				yield return null;
				
				// If the ability was cleared elsewhere, the loop ends without calling StopAbility
				// again.
				if(ability == null) 
				{
					_abilityTickCoroutine = null;
					yield break;
				}

				ability.Tick(Mathf.Max(_abilityStopTime - Time.time, 0f));
			}
			
			// The handle is cleared before StopAbility, so DeactivateAbility does not try to end
			// this coroutine.
			_abilityTickCoroutine = null;
			StopAbility();
		}
		
		
		/// <summary>
		/// Carries no payload. Its arrival alone tells remote machines to deactivate.
		/// </summary>
		[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
		public class StopAbilityMessage : NetworkWorldIdMessage<StopAbilityMessage>
		{
			protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)																
			{
				
			}
			
			
			protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)											
			{
				
			}
		}
		
		
		[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
		public class UpdateAbilityResourcesMessage : NetworkWorldIdMessage<UpdateAbilityResourcesMessage>
		{
			/// <summary>
			/// Written as an unsigned 16-bit value, so the range sent is 0 to 65535.
			/// </summary>
			public int resources;
			
			protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)																
			{
				writer.Write((ushort)resources);
			}
			
			
			protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)											
			{
				resources = reader.ReadUShort();
			}
		}
		
		
		/// <summary>
		/// Carries no payload. Its arrival alone tells remote machines to activate the ability.
		/// </summary>
		[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
		public class UseAbilityMessage : NetworkWorldIdMessage<UseAbilityMessage>
		{
			protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)																
			{
				
			}
			
			
			protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)											
			{
				
			}
		}
	}
}
