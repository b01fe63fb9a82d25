/*
 * When the projectile is destroyed, spawns one unrotated effect at its position. The prefab id is
 * resolved once in Awake. The zero collision mask means this node asks for no receiver collisions.
 */
using UnityEngine;
using Utilities.Singletons;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Effect On Destroy")]
	public class CreateEffectOnDestroy : ProjectileNode
	{
		//SERIALIZED
		public Effect effectPrefab;

		//NON-SERIALIZED
		protected int _effectPrefabId;

		//PROPERTIES
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return 0; } }

		//ProjectileNode
		protected override void Awake()
		{
			base.Awake();

			_effectPrefabId = EffectsManager.instance.GetEffectId(effectPrefab);
		}

		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type) { return type == TankSpawnedItemEventListenerType.OnDestroyed; }

		public override void OnDestroyed()
		{
			EffectsManager.instance.CreateEffect(_effectPrefabId, _tankSpawnedItem.transform.position, Quaternion.identity);
		}
	}
}
