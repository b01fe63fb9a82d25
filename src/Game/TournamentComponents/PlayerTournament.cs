/*
 * Keeps one networked participant record per player and ranks those records. On begin it listens
 * for players joining and leaving, creates a record for each player already present, and re-ranks
 * on every server-side score change. On the receiving side the records arrive over the network,
 * and static client events fill the same dictionary. Ending the tournament stops new records and
 * re-ranking, but removals are still handled until clearing destroys every remaining record.
 * OnDestroy detaches all of the static handlers.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.TournamentComponents
{
    public abstract class PlayerTournament<T> : Tournament where T : TournamentPlayerData<T>, new()
    {
        /// <summary>
        /// Add and remove key by player.id.index, while the client handlers key by data.index, the
        /// referenced playerId. A departed player's key stays with a null value.
        /// </summary>
        protected Dictionary<int, T> _tournamentPlayerData;

        public PlayerTournament()
        {
            _tournamentPlayerData = new Dictionary<int, T>();
        }

        /// <summary>
        /// Returns null when the player has no key and also when the key holds the null left by a
        /// removal.
        /// </summary>
        public override ITournamentParticipant GetParticipantForPlayer(TankPlayer player)
        {
            T data;
            if (_tournamentPlayerData.TryGetValue(player.id.index, out data))
            {
                return data;
            }

            return null;
        }

        public override ITournamentParticipant GetParticipantForPlayer(TankPlayer.TankPlayerReference player)
        {
            T data;
            if (_tournamentPlayerData.TryGetValue(player.playerId, out data))
            {
                return data;
            }

            return null;
        }

        /// <summary>
        /// Reading this tournament's state from the network is the point where it starts to follow
        /// records created, destroyed or re-ranked on this side.
        /// </summary>
        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            base.DeserializeNetworkState(reader, messageDelay);

            TournamentPlayerData<T>.onParticipantDataCreatedClient += OnTournamentPlayerDataCreatedClient;
            TournamentPlayerData<T>.onParticipantDataDestroyedClient += OnTournamentPlayerDataDestroyedClient;
            TournamentPlayerData<T>.onParticipantRankUpdatedClient += OnTournamentPlayerDataRankUpdatedClient;
        }

        protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
        {
            // The base removal runs first, and then the three client handlers attached in
            // DeserializeNetworkState are detached.
            base.DeserializeNetworkRemovalData(reader, messageDelay);

            TournamentPlayerData<T>.onParticipantDataCreatedClient -= OnTournamentPlayerDataCreatedClient;
            TournamentPlayerData<T>.onParticipantDataDestroyedClient -= OnTournamentPlayerDataDestroyedClient;
            TournamentPlayerData<T>.onParticipantRankUpdatedClient -= OnTournamentPlayerDataRankUpdatedClient;
        }

        /// <summary>
        /// A tournament destroyed with its world (the scene unloading) lets go of the static events
        /// it listens to, which would otherwise call it from the next world.
        /// </summary>
        protected void OnDestroy()
        {
            TankPlayer.onPlayerAdded -= OnPlayerAdded;
            TankPlayer.onPlayerRemoved -= OnPlayerRemoved;

            TournamentPlayerData<T>.onParticipantScoreChangedServer -= OnTournamentPlayerDataScoreChangedServer;
            TournamentPlayerData<T>.onParticipantDataCreatedClient -= OnTournamentPlayerDataCreatedClient;
            TournamentPlayerData<T>.onParticipantDataDestroyedClient -= OnTournamentPlayerDataDestroyedClient;
            TournamentPlayerData<T>.onParticipantRankUpdatedClient -= OnTournamentPlayerDataRankUpdatedClient;
        }

        protected override void OnBeginTournament()
        {
            // Subscribing before the loop means players who join after the start also get records
            // through the same OnPlayerAdded path.
            TankPlayer.onPlayerAdded += OnPlayerAdded;
            TankPlayer.onPlayerRemoved += OnPlayerRemoved;

            TournamentPlayerData<T>.onParticipantScoreChangedServer += OnTournamentPlayerDataScoreChangedServer;

            // Creates a record for each player present at the start.
            for (int i = 0; i < TankPlayer.playerCount; i++)
            {
                OnPlayerAdded(TankPlayer.GetPlayer(i));
            }
        }

        /// <summary>
        /// Removal stays subscribed so players who leave after the end still have their records
        /// destroyed. Only OnClearTournament stops that.
        /// </summary>
        protected override void OnEndTournament()
        {
            TankPlayer.onPlayerAdded -= OnPlayerAdded;

            TournamentPlayerData<T>.onParticipantScoreChangedServer -= OnTournamentPlayerDataScoreChangedServer;
        }

        /// <summary>
        /// Removal is unsubscribed first, then each current player's record is destroyed through
        /// OnPlayerRemoved. Players whose slot is already null are skipped.
        /// </summary>
        protected override void OnClearTournament()
        {
            TankPlayer.onPlayerRemoved -= OnPlayerRemoved;

            for (int i = 0; i < TankPlayer.playerCount; i++)
            {
                OnPlayerRemoved(TankPlayer.GetPlayer(i));
            }
        }

        /// <summary>
        /// Creates and registers a networked record, stores it under the player's id index, gives
        /// the player the record's rank visibility provider and adds it as a tournament
        /// participant.
        /// </summary>
        protected void OnPlayerAdded(TankPlayer player)
        {
            T data = TournamentPlayerData<T>.CreatePlayerData(player);
            _tournamentPlayerData[player.id.index] = data;
            player.AddVisibilityProvider(data.rankVisiblityProvider);

            AddTournamentParticipant(data);
        }

        protected void OnPlayerRemoved(TankPlayer player)
        {
            T data;
            // An earlier removal leaves the key with a null value.
            if (_tournamentPlayerData.TryGetValue(player.id.index, out data) && data != null)
            {
                // Undoes OnPlayerAdded in reverse. It takes back the provider and destroys the
                // record, which lets subclasses unhook events. It then nulls the slot rather than
                // deleting the key and drops the participant.
                player.RemoveVisibilityProvider(data.rankVisiblityProvider);
                TournamentPlayerData<T>.DestroyPlayerData(data, player);
                _tournamentPlayerData[player.id.index] = null;

                RemoveTournamentParticipant(data);
            }
        }

        /// <summary>
        /// Raised only after the server stores a new score, so each accepted change triggers one
        /// rank update.
        /// </summary>
        protected void OnTournamentPlayerDataScoreChangedServer(T data)
        {
            UpdateTournamentParticipantRank(data);
        }
        
        protected void OnTournamentPlayerDataCreatedClient(T data)
        {
            // Stores the record under its own index and replaces any earlier entry for that
            // player, before the base tournament is told.
            _tournamentPlayerData[data.index] = data;

            OnParticipantDataCreatedClient(data);
        }

        protected void OnTournamentPlayerDataDestroyedClient(T data)
        {
            // Mirrors server-side removal by nulling the slot instead of deleting the key.
            _tournamentPlayerData[data.index] = null;

            OnParticipantDataDestroyedClient(data);
        }

        protected void OnTournamentPlayerDataRankUpdatedClient(T data, int oldRank)
        {
            // oldRank is the value held before the message, so the base can compare it with
            // data.rank.
            OnParticipantRankUpdatedClient(data, oldRank);
        }
    }
}
