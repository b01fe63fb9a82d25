using UnityEngine;
using Utilities.Networking;

namespace Game
{
	/// <summary>
	/// Something a tankless player's camera can watch and spawn near: a teammate or a spawn point.
	/// </summary>
	public interface ISpectateTarget
	{
		NetworkWorldId id { get; }
		Transform transform { get; }

		/// <summary>
		/// True once the target can no longer be watched.
		/// </summary>
		bool unavailable { get; }

		/// <summary>
		/// True when losing this target waits before a new one is chosen.
		/// </summary>
		bool delayChange { get; }

		bool IsValidSpawnPointForPlayer(TankPlayer player);
	}
}
