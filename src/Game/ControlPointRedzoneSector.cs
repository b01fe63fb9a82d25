using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// A control point as a possible centre of the red zone. index is both this entry's place in
	/// Redzone.controlPointSectors and the index of the RedzoneSector holding the point (the
	/// control point sectors come first). playAreaSectorIndices lists the sectors of the play area
	/// around this centre by rank, the first closing last; orderedControlPointSectors lists the
	/// control point sectors by distance from this one.
	/// </summary>
	public class ControlPointRedzoneSector : MonoBehaviour
	{
		public ControlPoint controlPoint;
		public byte index;
		public byte[] playAreaSectorIndices;
		public ControlPointRedzoneSector[] orderedControlPointSectors;

		private Dictionary<byte, byte> _playAreaSectorOrders;

		/// <summary>
		/// The rank of each play area sector, by sector index.
		/// </summary>
		public Dictionary<byte, byte> playAreaSectorOrders
		{
			get
			{
				if (_playAreaSectorOrders == null)
				{
					_playAreaSectorOrders = new Dictionary<byte, byte>(playAreaSectorIndices.Length);

					for (int i = 0; i < playAreaSectorIndices.Length; i++)
					{
						_playAreaSectorOrders[playAreaSectorIndices[i]] = (byte)i;
					}
				}

				return _playAreaSectorOrders;
			}
		}
	}
}
