/*
 * Tracks a player's tank for its teammates' HUD and map. Create binds the indicator to a tank and
 * subscribes to the tank's damage, heal and resource events. On the peer with local authority,
 * Update sends position changes as small steps relative to lastSyncedPosition, and both sides
 * advance that base by the same quantized amount. Health changes and resource pickups are queued
 * as messages, and on receipt they set the same timestamps on other peers. The full state (player,
 * position and health) is serialized only for connections that own a teammate of the tank's
 * player, and OnDeactivate undoes Create's subscriptions and resets the timestamps.
 */
using UnityEngine;
using Game.ObjectiveIndicatorComponents.Messages;
using Game.TankComponents;
using Utilities;
using Utilities.Networking;

namespace Game
{
	/// <summary>
	/// Marks a player's tank for its teammates, with its health and when it was last damaged,
	/// healed or collected resources. The position follows the tank in small quantized steps.
	/// </summary>
	public class TankObjectiveIndicator : ObjectiveIndicator<TankObjectiveIndicator>, INetworkWorldConnectionVisibilityProvider
	{
		/// <summary>
		/// A step is clamped to plus or minus 2 units and sent in 8 bits, one of which holds the
		/// sign.
		/// </summary>
		protected const float positionStepMax = 2.0f;
		protected const int positionStepBits = 8;
		protected const float positionSyncDistance = 0.1f;

		/// <summary>
		/// This is the base shared by sender and receivers; position returns it, so even the
		/// authority shows the synced point rather than the live one.
		/// </summary>
		public Vector2 lastSyncedPosition;
		/// <summary>
		/// float.MinValue stands for an event that has not happened yet.
		/// </summary>
		public float lastTankDamagedTime = float.MinValue;
		public float lastTankHealedTime = float.MinValue;
		public float lastTankCollectedResourcesTime = float.MinValue;
		public float normalizedTankHealth = 1.0f;

		protected PlayerTank _tank;
		protected TankPlayer.TankPlayerReference _player;

		protected NetworkWorldIdMessageHandlerDelayed<UpdatePlayerPosition> _updatePositionMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<UpdateTankHealth> _updateHealthMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<CollectResources> _collectResourcesMessageHandler;

		public bool spottedEnemy { get { return _player.spottedEnemy; } }

		public override Vector2 position { get { return lastSyncedPosition; } }
		public override string displayName { get { return _player.name; } }

		protected override void Awake()
		{
			base.Awake();

			// The position handler's creation callback stamps this indicator onto every message it
			// queues.
			_updatePositionMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdatePlayerPosition>(id, OnUpdatePositionMessageReceived, OnUpdatePositionMessageCreated);
			_updateHealthMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateTankHealth>(id, OnUpdateHealthMessageReceived);
			_collectResourcesMessageHandler = new NetworkWorldIdMessageHandlerDelayed<CollectResources>(id, OnCollectResourcesMessageReceived);
		}

		public void Create(PlayerTank tank)
		{
			_tank = tank;
			_player = tank.player;
			lastSyncedPosition = tank.transform.position;
			// The starting health is recorded without touching the timestamps, so the first change
			// is compared against it.
			normalizedTankHealth = GetNormalizedHealth();

			tank.onDamaged += OnTankHealthChanged;
			tank.onHealed += OnTankHealthChanged;
			tank.onCollectResources += OnTankCollectedResources;

			AddVisibilityProvider(this);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			// _tank is null if Create was not called, and then there is nothing to unsubscribe.
			if (_tank != null)
			{
				_tank.onDamaged -= OnTankHealthChanged;
				_tank.onHealed -= OnTankHealthChanged;
				_tank.onCollectResources -= OnTankCollectedResources;
				RemoveVisibilityProvider(this);
				_tank = null;
			}

			_player = TankPlayer.TankPlayerReference.nullReference;
			// Resets all three timestamps to mean "never".
			lastTankDamagedTime = lastTankHealedTime = lastTankCollectedResourcesTime = float.MinValue;
		}

		protected void Update()
		{
			// Only the authority that has a tank sends its position.
			if (_tank == null || !localAuthority)
			{
				return;
			}

			Vector2 delta = (Vector2)_tank.transform.position - lastSyncedPosition;

			// Comparing squares avoids a square root; a move shorter than 0.1 units is not sent.
			if (delta.sqrMagnitude < positionSyncDistance * positionSyncDistance)
			{
				return;
			}

			UpdatePlayerPosition message = _updatePositionMessageHandler.QueueMessage();
			message.lastSyncedPosition = lastSyncedPosition;
			// The message carries both the old base and the live position.
			message.position = _tank.transform.position;

			// Moves by the step the clients will read, so both sides keep the same base.
			lastSyncedPosition += new Vector2(QuantizePositionStep(delta.x), QuantizePositionStep(delta.y));
		}

		/// <summary>
		/// Seen by the connections of the tank's teammates, not by its own player.
		/// </summary>
		bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
		{
			// Hidden from every connection when no player is set, and always hidden from the
			// player's own connection.
			if (_player.isNull || connection == _player.owner)
			{
				return false;
			}

			for (int i = 0; i < TankPlayer.playerCount; i++)
			{
				TankPlayer player = TankPlayer.GetPlayer(i);

				// Visible as soon as the connection owns any player on the tank's team.
				if (player.id.owner == connection && player.team == _player.team)
				{
					return true;
				}
			}

			return false;
		}

		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			TankPlayer.SerializeTankPlayerReference(writer, _player);
			// Position is written as full floats, so a new reader starts from the exact base that
			// later steps build on.
			writer.Write(lastSyncedPosition.x);
			writer.Write(lastSyncedPosition.y);
			// Health is written in 8 bits over 0 to 1, and DeserializeNetworkState must read the
			// fields in this same order and size.
			writer.Write(normalizedTankHealth, 1.0f, 8, false);
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			_player = TankPlayer.DeserializeTankPlayerReference(reader);
			lastSyncedPosition = new Vector2(reader.ReadFloat(), reader.ReadFloat());
			normalizedTankHealth = reader.ReadFloat(1.0f, 8, false);
		}

		protected float GetNormalizedHealth()
		{
			// For example, 30 of 120 health gives 0.25, a zero maxHealth gives 0, and Clamp01 caps
			// overhealing at 1.
			return _tank.stats.maxHealth > 0 ? Mathf.Clamp01((float)_tank.health / _tank.stats.maxHealth) : 0.0f;
		}

		protected void OnTankHealthChanged()
		{
			float health = GetNormalizedHealth();
			// The timestamps are set before the message is queued, so this peer records the change
			// the same way its receivers do.
			UpdateTankHealthTimes(health);
			_updateHealthMessageHandler.QueueMessage().normalizedHealth = health;
		}

		protected void OnTankCollectedResources()
		{
			lastTankCollectedResourcesTime = Time.time;
			_collectResourcesMessageHandler.QueueMessage();
		}

		protected void UpdateTankHealthTimes(float health)
		{
			// Equal health leaves both timestamps alone; only the direction of the change matters.
			if (health < normalizedTankHealth)
			{
				lastTankDamagedTime = Time.time;
			}
			else if (health > normalizedTankHealth)
			{
				lastTankHealedTime = Time.time;
			}

			normalizedTankHealth = health;
		}

		protected void OnUpdatePositionMessageCreated(UpdatePlayerPosition message)
		{
			message.indicator = this;
		}

		protected void OnUpdatePositionMessageReceived(UpdatePlayerPosition message, float timeSinceMessageReceived)
		{
		}

		protected void OnUpdateHealthMessageReceived(UpdateTankHealth message, float timeSinceMessageReceived)
		{
			UpdateTankHealthTimes(message.normalizedHealth);
		}

		protected void OnCollectResourcesMessageReceived(CollectResources message, float timeSinceMessageReceived)
		{
			lastTankCollectedResourcesTime = Time.time;
		}

		/// <summary>
		/// The value a signed 8-bit step of at most 2 units reads back as.
		/// </summary>
		protected static float QuantizePositionStep(float value)
		{
			// For example, a delta of 5 units is clamped to 2, so lastSyncedPosition moves about 2
			// units and the following frames send the rest.
			value = Mathf.Clamp(value, -positionStepMax, positionStepMax);
			// The encode and decode round trip gives the value a receiver reads back, and the sign
			// is put back afterwards.
			float step = BitPacker.GetFloatForUInt(BitPacker.GetUIntForFloat(value, positionStepMax, positionStepBits - 1), positionStepBits - 1, positionStepMax);
			return value < 0.0f ? -step : step;
		}
	}
}
