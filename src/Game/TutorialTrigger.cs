/*
 * Abstract tutorial step that fires Trigger once the tracked controller's player has a tank inside
 * this 2D trigger and meets optional level and kill thresholds. It follows the controller through
 * static added and removed events, and it counts kills through that player's destroyed-tank event.
 * Each Update purges tanks and checks them, and setting _triggered stops all later checks.
 */
using Game.TankComponents;
using UnityEngine;

namespace Game
{
	public abstract class TutorialTrigger : MonoBehaviour
	{
		// Inspector Fields
		[Header ("Trigger Settings")]
		public int minPlayerLevel = -1;
		public int minPlayerKills = -1;

		// Member Fields
		protected TankCollectionTrigger _tankTrigger;
		protected TankPlayerController _controller;
		/// <summary>
		/// Kills are counted from the first controller added and are never reset.
		/// </summary>
		protected int _controllerKills;
		protected bool _triggered;

		// Member Methods
		protected abstract void Trigger();
		
		// Unity Messages
		protected void Awake()
		{
			_tankTrigger = new TankCollectionTrigger();
			
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;
		}
		
		protected void OnDestroy()
		{
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
		}

		protected void Update()
		{
			if (_controller == null)
				return;
			
			if (_triggered)
				return;

			_tankTrigger.PurgeEmptyTanks();

			for (int t = 0; t < _tankTrigger.tanks.Count; ++t)
			{
				if (ShouldTrigger(_tankTrigger.tanks[t]))
				{
					Trigger();
					_triggered = true;
				}
			}
		}
		
		protected void OnTriggerEnter2D(Collider2D collision)
		{
			_tankTrigger.OnTriggerEnter2D(collision);
		}
		
		protected void OnTriggerExit2D(Collider2D collision)
		{
			_tankTrigger.OnTriggerExit2D(collision);
		}
		
		// Delegates
		protected void OnControllerAdded(TankPlayerController controller)
		{
			_controller = controller;

			_controller.player.onDestroyedPlayerTank += OnControllerDestroyedPlayerTank;
		}
		
		protected void OnControllerRemoved(TankPlayerController controller)
		{
			// A removal only clears the field if it is for the controller currently tracked.
			if (_controller == controller)
				_controller = null;
		}

		protected void OnControllerDestroyedPlayerTank(DestroyedPlayerTankInfo info)
		{
			_controllerKills++;
		}

		protected virtual bool ShouldTrigger(PlayerTank tank)
		{
			// For example, with minPlayerLevel 5 a level 4 tank fails, while a minPlayerKills of
			// -1 imposes no kill requirement.
			bool shouldTriggerLevel = (minPlayerLevel > 0) ? tank.level >= minPlayerLevel : true;
			bool shouldTriggerKills = (minPlayerKills > 0) ? _controllerKills >= minPlayerKills : true;

			return tank.player == _controller.player && shouldTriggerLevel && shouldTriggerKills;
		}
	}
}
