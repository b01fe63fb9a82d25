/*
 * Conveyor belts move whatever their trigger holds along the belt's local up axis, at activeSpeed
 * or inactiveSpeed depending on the activation state the base class keeps. OnNetworkWorldCreated
 * collects all belts, and UpdateConveyorBelts, which needs that list, pushes each belt's velocity
 * through its FloorMovementVolumeTrigger. RefreshActiveState picks the speed and mirrors it into
 * the belt shader's scroll rate.
 */
using Game.TankComponents;
using static Game.TankPlayer;
using UnityEngine;

namespace Game
{
	[RequireComponent(typeof(BoxCollider2D))]
	public class ConveyorBelt : StaticActivateableObject
	{
		static ConveyorBelt[]		_conveyorBelts;

		[Header("Speed Settings")]
		public float			inactiveSpeed;
		public float			activeSpeed;

		[Header("Mesh Settings")]
		public float			meshHeight				= 0.05F;

		[Header("Display Settings")]
		public float			uvScrollScale			= 1.0F;
		
		protected BoxCollider2D			_collider;
		protected FloorMovementVolumeTrigger	_trigger;
		protected Vector2				_movementDirection;
		protected float					_currentSpeed;

		protected MeshRenderer			_beltRenderer;
		protected MaterialPropertyBlock	_beltMaterialPropertyBlock;
		protected Vector2				_beltMaterialScale;

		public static void	OnNetworkWorldCreated()
		{
			_conveyorBelts	= FindObjectsOfType<ConveyorBelt>();
		}

		public static void	OnNetworkWorldDestroyed()
		{
			_conveyorBelts	= null;
		}
		
		public static void	UpdateConveyorBelts()
		{
			for (int i = 0; i < _conveyorBelts.Length; ++i)
				_conveyorBelts[i].UpdateConveyorBelt();
		}

		public override Bounds	bounds { get { return _collider.bounds; } }

		protected override void	Awake()
		{
			_collider		= GetComponent<BoxCollider2D>();
			_trigger		= new FloorMovementVolumeTrigger();

			// Captured once, so rotating the belt later does not change the push direction.
			_movementDirection	= transform.up;

			_beltRenderer			= GetComponent<MeshRenderer>();
			if (_beltRenderer != null)
			{
				_beltMaterialPropertyBlock	= new MaterialPropertyBlock();
				_beltMaterialScale			= _beltRenderer.sharedMaterial.mainTextureScale;
			}
			
			base.Awake();
		}
		
		protected void	UpdateConveyorBelt()
		{
			_trigger.PurgeBadReceivers();
			// Stale receivers are purged first so only current occupants get the velocity.
			_trigger.UpdateMovement(_movementDirection * _currentSpeed);
		}
		
		protected void	OnTriggerEnter2D(Collider2D collider)
		{
			_trigger.OnTriggerEnter2D(collider);
		}
		
		protected void	OnTriggerExit2D(Collider2D collider)
		{
			_trigger.OnTriggerExit2D(collider);
		}

		/// <summary>
		/// No per-player work; the speed change happens in RefreshActiveState.
		/// </summary>
		protected override void	OnActivate(TankPlayerReference player)
		{
		}
		
		protected override void	OnDeactivate(TankPlayerReference player)
		{
		}

		protected override void	RefreshActiveState()
		{
			base.RefreshActiveState();

			_currentSpeed	= active ? activeSpeed : inactiveSpeed;

			if (_beltRenderer != null)
				SetBeltMaterialPropertyBlock();
		}

		protected void	SetBeltMaterialPropertyBlock()
		{
			float	scrollRateW;

			_beltRenderer.GetPropertyBlock(_beltMaterialPropertyBlock);

			// W carries the direction's sign, 1 for a stopped belt; e.g. speed 2 with
			// uvScrollScale 1 gives (0, -2, 1, 1), speed -2 gives (0, 2, 1, -1).
			scrollRateW	= Mathf.Approximately(_currentSpeed, 0.0F) ? 1.0F : Mathf.Sign(_currentSpeed);
			_beltMaterialPropertyBlock.SetVector("_ScrollRate", new Vector4(0.0F, -_currentSpeed * uvScrollScale, 1.0F, scrollRateW));

			_beltRenderer.SetPropertyBlock(_beltMaterialPropertyBlock);
		}
	}
}
