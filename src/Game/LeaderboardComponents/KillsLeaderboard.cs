/*
 * Keeps a per-player score for the kills leaderboard. Each player's data adds one when the player
 * raises onDestroyedPlayerTank and goes back to zero when it raises onTankDestroyedByPlayer. The
 * leaderboard component calls the data type's network-world setup before its base lifetime starts
 * and the teardown after it ends.
 */
namespace Game.LeaderboardComponents
{
	using UnityEngine;
	using TankPlayerComponents;

	public class KillsLeaderboardPlayerData : LeaderboardPlayerData<KillsLeaderboardPlayerData>
	{
		protected override void OnCreated(TankPlayer player)
		{
			base.OnCreated(player);

			player.onDestroyedPlayerTank += OnDestroyedPlayerTank;
			player.onTankDestroyedByPlayer += OnTankDestroyedByPlayer;
		}
		protected override void OnDestroyed(TankPlayer player)
		{
			base.OnDestroyed(player);

			// Removing the same two handlers that OnCreated added means destroyed data no longer
			// changes score.
			player.onDestroyedPlayerTank -= OnDestroyedPlayerTank;
			player.onTankDestroyedByPlayer -= OnTankDestroyedByPlayer;
		}

		protected void OnDestroyedPlayerTank(DestroyedPlayerTankInfo info)
		{
			score++;
		}
		protected void OnTankDestroyedByPlayer(DestroyedPlayerTankInfo info)
		{
			score = 0;
		}
	}

	public class KillsPlayerLeaderboard : PlayerLeaderboard<KillsLeaderboardPlayerData>
	{
		protected override void Start()
		{
			KillsLeaderboardPlayerData.OnNetworkWorldCreated();

			base.Start();
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			KillsLeaderboardPlayerData.OnNetworkWorldDestroyed();
		}
	}
}
