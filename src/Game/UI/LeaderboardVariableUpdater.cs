/*
 * Copies leaderboard data into the UIDesigner "LeaderboardVariables" collection so the UI can bind
 * to it. Before the first scene loads, Initialize caches the collection and subscribes to
 * Leaderboard.onLeaderboardsRefreshed. Each refresh rebuilds the "leaderboards" list, giving every
 * leaderboard entry its own nested "players" list and a display name.
 */
using Social;
using UIDesigner;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// This class updates UIDesigner's leaderboard variable collections accordingly to leaderboard changes.
    /// </summary>
    public static class LeaderboardVariableUpdater
    {
        private const string _leaderboardVariablesName = "LeaderboardVariables";
        private const string _leaderboardVariable = "leaderboards";
        private const string _playersVariable = "players";
        /// <summary>
        /// Shares the key "name" with _playerNameVariable without clashing, because one is set on
        /// leaderboard entries and the other on player entries.
        /// </summary>
        private const string _leaderboardNameVariable = "name";
        private const string _rankVariable = "rank";
        private const string _scoreVariable = "score";
        private const string _playerNameVariable = "name";
        private const string _localUserVariable = "localUser";

        ///-------------------------------------------------------------------------------------------------

        private static GlobalVariableCollection _leaderboardVariables;

        ///-------------------------------------------------------------------------------------------------

        /// <summary>
        ///     Loads runtime leaderboard UIDesigner's variables.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            // The null check means a repeated call doesn't subscribe the refresh handler a second
            // time.
            if (_leaderboardVariables == null)
            {
                _leaderboardVariables = GlobalVariableCollection.variableCollections[_leaderboardVariablesName] as GlobalVariableCollection;

                // Nothing is filled here, so the lists stay as they are until the first refresh
                // event fires.
                Leaderboard.onLeaderboardsRefreshed += OnLeaderboardsRefreshed;
            }
        }

        ///-------------------------------------------------------------------------------------------------

        /// <summary>
        /// Handles leaderboards refreshed event.
        /// </summary>
        private static void OnLeaderboardsRefreshed()
        {
            _leaderboardVariables.UpdateList(_leaderboardVariable, Leaderboard.leaderboards, InitializeLeaderboard);
        }

        private static void InitializeLeaderboard(Leaderboard leaderboard, CustomObject customObject)
        {
            // Each leaderboard entry holds its own nested players list, rebuilt from usersList
            // whenever the outer list is updated.
            customObject.UpdateList(_playersVariable, leaderboard.usersList, InitializeLeaderboardPlayer);
            customObject.Set(_leaderboardNameVariable, leaderboard.settings.displayName.text);
        }

        private static void InitializeLeaderboardPlayer(SocialUserLeaderboard player, CustomObject customObject)
        {
            // Turns the zero-based position into a displayed rank, so position 0 shows as rank 1.
            customObject.Set(_rankVariable, player.position + 1);
            customObject.Set(_scoreVariable, player.score);
            customObject.Set(_playerNameVariable, player.name);
            // Only the row whose playerId matches the local user's gets true.
            customObject.Set(_localUserVariable, player.playerId == SocialUser.localUser.playerId);
        }
    }
}
