/*
 * Tracks the tanks inside a circular trigger by forwarding the enter and exit events to a
 * TankCollectionTrigger. SetRadius resizes the circle.
 */
using UnityEngine;
using Utilities.Extensions;

namespace Game.ProjectileNodes
{
	[RequireComponent(typeof(CircleCollider2D), typeof(Rigidbody2D))]
	public class HomingCollision : MonoBehaviour
	{
		//NON-SERIALIZED
		protected CircleCollider2D _collider;

		//PROPERTIES
		public TankCollectionTrigger tankCollection { get; protected set; }

		//MonoBehaviour
		protected void Awake()
		{
			_collider = GetComponent<CircleCollider2D>();
			// Making the collider a trigger and the body kinematic lets it detect overlaps without
			// pushing anything.
			_collider.isTrigger = true;
			GetComponent<Rigidbody2D>().isKinematic = true;

			tankCollection = new TankCollectionTrigger();
		}

		protected void OnTriggerEnter2D(Collider2D collider) { tankCollection.OnTriggerEnter2D(collider); }
		protected void OnTriggerExit2D(Collider2D collider) { tankCollection.OnTriggerExit2D(collider); }

		//EVENTS
		public void SetRadius(float radius)
		{
			_collider.radius = radius;
		}
	}
}
