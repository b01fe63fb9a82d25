using UnityEngine;
using Utilities.Recycling;

namespace Game
{
	/// <summary>
	/// A pooled visual or sound made by EffectsManager. Active only while in use; it returns itself
	/// to its pool with recycler.DeactivateObject(this).
	/// </summary>
	public abstract class Effect : RecycleableMonoBehaviour<Effect>
	{
		protected virtual void Awake()
		{
		}
	}
}
