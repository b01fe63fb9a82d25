/*
 * Base for movement models: each turns input and a millisecond step into a displacement, updating
 * the shared velocity as it goes.
 */
using System;

using Game.TankComponents.Settings;

using UnityEngine;

namespace Game.TankComponents
{
	public abstract class TankMovement : MonoBehaviour
	{
		public Game.TankComponents.Settings.Acceleration accelerationSettings;
		
		/// <summary>
		/// These fields are not serialized, so they must be set at runtime before UpdateMovement
		/// runs.
		/// </summary>
		[NonSerialized]
		public Transform    transform;
		[NonSerialized]
		public Stats        stats;
		[NonSerialized]
		public Vector2      velocity;
		
		public abstract Vector2 UpdateMovement(Vector2 moveInput, int deltaTimeMS);
	}
}
