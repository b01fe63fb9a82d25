/*
 * Mine node that runs the explosion logic it inherits when its mine is destroyed. It subscribes
 * only to the OnDestroyed event and turns off object prediction for the explosion.
 */
using UnityEngine;

using Game.TankComponents;
using Utilities.Networking;
using Utilities.Recycling;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Create Explosion On Destroy")]
	public class CreateExplosionOnDestroy : CreateExplosionNode
	{
		protected override bool _shouldPredictObject { get { return false; } }
		
		
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			// OnDestroyed is the only event this node asks for.
			return type == TankSpawnedItemEventListenerType.OnDestroyed;
		}
		
		
		public override void OnDestroyed()
		{
			CreateExplosion();
		}
	}
}
