using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	/// <summary>
	/// A networked marker the HUD and map point at. Every active indicator of type T on this peer
	/// is listed in activation order.
	/// </summary>
	public abstract class ObjectiveIndicator<T> : NetworkWorldConnectionVisibleMonoBehaviour where T : ObjectiveIndicator<T>
	{
		private static List<T> _indicators;

		public static int indicators { get { return _indicators == null ? 0 : _indicators.Count; } }

		public static T GetIndicator(int index)
		{
			return _indicators[index];
		}

		public static new void OnNetworkWorldCreated()
		{
			_indicators = new List<T>();
		}

		public static new void OnNetworkWorldDestroyed()
		{
			_indicators = null;
		}

		public Color displayColor = Color.white;

		public abstract Vector2 position { get; }
		public abstract string displayName { get; }

		public override void OnActivate()
		{
			base.OnActivate();

			_indicators.Add((T)this);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			if (_indicators != null)
			{
				_indicators.Remove((T)this);
			}
		}

		/// <summary>
		/// The HUD arrow shows while the objective is off the camera's view.
		/// </summary>
		public virtual bool ShowOnHUD(Camera camera, TankPlayer player)
		{
			Vector3 viewportPoint = camera.WorldToViewportPoint(position);
			return viewportPoint.x < 0.0f || viewportPoint.x > 1.0f || viewportPoint.y < 0.0f || viewportPoint.y > 1.0f;
		}

		/// <summary>
		/// The direction from the player to the objective.
		/// </summary>
		public Vector2 GetDirectionToPlayer(TankPlayer player)
		{
			return (position - player.position).normalized;
		}

		public float GetDistanceToPlayer(TankPlayer player)
		{
			return Vector2.Distance(position, player.position);
		}
	}
}
