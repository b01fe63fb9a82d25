/*
 * Chest drop asset with an open model and flags; when ignoreTier is set, it is looked up by its
 * plain name instead of by tier.
 */
using UnityEngine;
using Game.UI;

namespace Game.Drops {
	[CreateAssetMenu(fileName = "Chest", menuName = "Drops/Chest")]
	public class Chest : Drop<Chest> {
		#region Public Variables
		public ChestOpenModel openModel;
		public bool ignoreTier;
		public string analyticsName;
		public bool tutorial;
		#endregion

		#region Drop Overrides
		protected override bool tiered {
			get { return !ignoreTier; }
		}
		#endregion
	}
}
