using UnityEngine;

namespace Game.UI
{
	/// <summary>One moving part of a chest model that animates itself open.</summary>
	public abstract class ChestOpenModelLid : MonoBehaviour
	{
		/// <summary>Start the open animation.</summary>
		public abstract void Open();
	}
}
