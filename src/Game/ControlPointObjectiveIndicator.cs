/*
 * Shows a control point's marker to every player, placed at the centre of its bounds and named
 * after it. Create sets the point and registers this indicator as its own visibility provider;
 * OnDeactivate removes that provider and clears the point.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	/// <summary>
	/// Marks an active control point for every player.
	/// </summary>
	public class ControlPointObjectiveIndicator : ObjectiveIndicator<ControlPointObjectiveIndicator>, INetworkWorldConnectionVisibilityProvider
	{
		protected ControlPoint _controlPoint;

		/// <summary>
		/// Without a point, such as after deactivation, the marker falls back to the origin.
		/// </summary>
		public override Vector2 position { get { return _controlPoint == null ? Vector2.zero : (Vector2)_controlPoint.bounds.center; } }
		public override string displayName { get { return _controlPoint == null ? null : _controlPoint.displayName; } }

		public void Create(ControlPoint controlPoint)
		{
			_controlPoint = controlPoint;

			AddVisibilityProvider(this);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			RemoveVisibilityProvider(this);
			_controlPoint = null;
		}

		bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
		{
			return true;
		}

		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			NetworkWorldId.SerializeReference(writer, _controlPoint.id);
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			NetworkWorldId id = NetworkWorldId.DeserializeReference(reader);
			// An id that is null or names another kind of object leaves no point.
			_controlPoint = id == null ? null : id.networkObject as ControlPoint;
		}
	}
}
