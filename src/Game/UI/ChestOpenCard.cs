/*
 * Base card that caches its own Transform in Awake for callers.
 */
using UnityEngine;

namespace Game.UI
{
	public class ChestOpenCard : MonoBehaviour
	{
		public Transform transform { get; protected set; }

		// Methods
		protected void Awake() {
			this.transform = GetComponent<Transform>();
		}
	}

}
