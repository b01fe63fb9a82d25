/*
 * Engram drop asset with an open model; it is always tiered, so lookup names carry a tier suffix.
 */
using UnityEngine;
using Game.UI;

namespace Game.Drops {
	[CreateAssetMenu(fileName = "Engram", menuName = "Drops/Engram")]
	public class Engram : Drop<Engram> {
		#region Public Variables
		public EngramOpenModel openModel;
		#endregion

		#region Drop Overrides
		protected override bool tiered {
			get { return true; }
		}
		#endregion
	}
}
