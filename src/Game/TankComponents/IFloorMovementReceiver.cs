using UnityEngine;

namespace Game.TankComponents
{
	/// <summary>
	/// Something moved along by the floor under it (conveyor belts).
	/// </summary>
	public interface IFloorMovementReceiver
	{
		void AddFloorMovement(Vector2 movement);
	}
}
