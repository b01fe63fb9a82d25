/*
 * Base for volumes such as the buff and damage volumes. It tracks tanks overlapping its polygon
 * collider through a TankCollectionTrigger fed by the 2D trigger callbacks, and builds a render
 * mesh from the collider outline. Its effective enabled state is the inverse of the activateable
 * active flag when defaultEnabled is set, and equal to it otherwise. Disabling turns off the
 * collider, swaps to disabledMaterial and clears the tracked tanks. Both shown subclasses call
 * UpdateStaticTriggerableVolume each tick before reading the tanks, so tanks that have gone away
 * are purged first.
 */
using UnityEngine;
using System.Collections.Generic;
using Utilities.Networking;

namespace Game
{
	/// <summary>
	/// Basically a trigger that instead triggers events.
	/// </summary>
	[RequireComponent(typeof(PolygonCollider2D))]
	public class StaticTriggerableVolume : StaticActivateableObject
	{
		// Inspector Fields
		[Header ("Trigger Settings")]
		public bool defaultEnabled = true;
		
		[Header ("Mesh Settings")]
		public float meshHeight;
		
		[Header ("Rendering Settings")]
		public Material disabledMaterial;
		
		// Member Fields
		protected PolygonCollider2D _collider;
		protected MeshRenderer _renderer;
		/// <summary>
		/// Holds the renderer's starting material so it can be restored when the volume is enabled
		/// again.
		/// </summary>
		protected Material _defaultMaterial;

		protected TankCollectionTrigger _tankTrigger;

		// Virtuals
		public override Bounds bounds { get { return _collider.bounds; } }
		
		// Unity Messages
		protected override void Awake()
		{
			// Grab components
			_collider = GetComponent<PolygonCollider2D>();
			_renderer = GetComponent<MeshRenderer>();

			if (_renderer != null)
				_defaultMaterial = _renderer.sharedMaterial;

			_tankTrigger = new TankCollectionTrigger();

			CreateMesh();

			base.Awake();
		}
		
		// Virtual Methods
		protected virtual void UpdateStaticTriggerableVolume()
		{
			_tankTrigger.PurgeEmptyTanks();
		}
		
		public void CreateMesh()
		{
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			
			if (meshFilter == null)
				return;
			
			// CreateMesh is public and may run before Awake has cached the collider, so it fetches
			// the collider itself.
			if (_collider == null)
				_collider = GetComponent<PolygonCollider2D>();
			
			// Create 3D mesh
			Mesh mesh = new Mesh();
			Vector2[] points = _collider.points;
			
			Vector3[] vertices = new Vector3[points.Length];
			
			// Vertices and UVs are written in reverse point order, and the reversed list is
			// triangulated so the indices line up. For example, points P0,P1,P2 become vertices
			// P2,P1,P0, each at z = -meshHeight.
			for(int i = 0; i < points.Length; i++)
				vertices[vertices.Length - 1 - i] = new Vector3(points[i].x, points[i].y, -meshHeight);
			
			Vector2[] meshUVs = new Vector2[points.Length];
			
			for(int i = 0; i < points.Length; i++)
				meshUVs[meshUVs.Length - 1 - i] = points[i];
				
			List<Vector2> vectorList = new List<Vector2>(_collider.points);
			vectorList.Reverse();
				
			mesh.vertices = vertices;
			mesh.triangles = Triangulator.Triangulate(vectorList);
			mesh.uv = meshUVs;
			
			meshFilter.sharedMesh = mesh;
		}

		protected void OnTriggerEnter2D(Collider2D collider)
		{
			_tankTrigger.OnTriggerEnter2D(collider);
		}

		protected void OnTriggerExit2D(Collider2D collider)
		{
			_tankTrigger.OnTriggerExit2D(collider);
		}

		protected override void OnActivate(TankPlayer.TankPlayerReference player) { }

		protected override void OnDeactivate(TankPlayer.TankPlayerReference player) { }

		protected override void RefreshActiveState()
		{
			base.RefreshActiveState();

			bool activated;
			
			// For example, with defaultEnabled true, activating the object switches the volume
			// off, and deactivating it switches it back on.
			if (defaultEnabled)
				activated = !active;
			else
				activated = active;
			
			_collider.enabled = activated;

			if (_renderer != null)
				_renderer.sharedMaterial = (activated) ? _defaultMaterial : disabledMaterial;

			// Clearing tracked tanks means the next subclass update sees no tanks, so BuffVolume
			// strips its buffs and DamageVolume deals no damage.
			if (!activated)
				_tankTrigger.Clear();
		}
	}
}
