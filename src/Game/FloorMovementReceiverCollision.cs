using UnityEngine;
using Game.TankComponents;

namespace Game
{
	/// <summary>
	/// A collider that floor movers (conveyor belts) find, passing their movement on to the
	/// receiver it belongs to.
	/// </summary>
	public abstract class FloorMovementReceiverCollision : MonoBehaviour
	{
		public abstract void AddFloorMovement(Vector2 movement);
	}

	/// <summary>
	/// Passes floor movement on to the T in this object or its parents.
	/// </summary>
	public abstract class FloorMovementReceiverCollision<T> : FloorMovementReceiverCollision where T : Component, IFloorMovementReceiver
	{
		protected T _receiver;

		protected virtual void Awake()
		{
			_receiver = GetComponentInParent<T>();
		}

		public override void AddFloorMovement(Vector2 movement)
		{
			_receiver.AddFloorMovement(movement);
		}
	}
}
