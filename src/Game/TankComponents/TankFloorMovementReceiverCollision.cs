/*
 * Binds the generic floor-movement receiver to TankMovementCollision without adding behaviour.
 */
using UnityEngine;

namespace Game.TankComponents
{
	public class TankFloorMovementReceiverCollision : FloorMovementReceiverCollision<TankMovementCollision>
	{
	}
}
