/*
 * Drops a projectile along its z axis so that it lands after a curve-defined fall time. OnCreated
 * records the start height and derives a constant acceleration from it. OnUpdated then sets z on
 * each step from that acceleration, so OnCreated must run first.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Gravity")]
	public class Gravity : ProjectileNode
	{
		[Header("Attributes")] 
		public TankTurretFireCurve fallTime;

		protected float _startHeight;
		protected float _gravity;
		
		public Transform transform { get; protected set;}

		// Properties
		public override float maxTime { get { return TankTurretFireCurveMaxValue(fallTime); } }
		public override float maxHoldTime { get { return TankTurretFireCurveMaxTime(fallTime, TankTurretFireCurveType.HoldTime); } }
		public override int maxShots { get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(fallTime, TankTurretFireCurveType.Shots)); } }

		// Overrides
		protected override void Awake()
		{
			base.Awake();
			transform = gameObject.GetComponent<Transform>();
		}
		
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnUpdated || type == TankSpawnedItemEventListenerType.OnCreated;
		}
		
		public override void OnCreated()
		{
			base.OnCreated();
			float fallTimeValue = fallTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			_startHeight = transform.position.z;
			// From h = ½·g·t²: a height of 2 and a fall time of 1 give g = 2 / 0.5 = 4.
			_gravity = _startHeight / (0.5f * fallTimeValue * fallTimeValue);
		}

		public override bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
		{
			base.OnUpdated(time, ref position, ref velocity, ref rotation);
			float fallTimeValue = fallTime.Evaluate(_tankSpawnedItem.holdTime, _tankSpawnedItem.shotNumber);
			float timeRemaining = fallTimeValue - (fallTimeValue - time);
			// Example with height 2, g 4 and fall time 1: at time 0.5 the term is 1 − (1 − 0.5) =
			// 0.5, so z = 2 − 0.5·4·0.25 = 1.5; at time 1, z = 0.
			position.z = _startHeight - 0.5f * (_gravity * timeRemaining * timeRemaining);
			return false;
		}
	}
}
