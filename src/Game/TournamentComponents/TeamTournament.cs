/*
 * Keeps one networked participant record per team and ranks those records. On begin it listens for
 * teams being added and removed, creates a record for each existing team, and re-ranks on every
 * server-side score change. On the receiving side the records arrive over the network, and static
 * client events fill the same dictionary. Ending stops new records and re-ranking, but team
 * removals are handled until clearing destroys all remaining records. OnDestroy detaches every
 * static handler.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.TournamentComponents
{
    public abstract class TeamTournament<T> : Tournament where T : TournamentTeamData<T>, new()
    {
        /// <summary>
        /// Add and remove key by team.id.index, while the client handlers key by data.index, the
        /// referenced teamId. A removed team's key stays with a null value.
        /// </summary>
        protected Dictionary<int, T> _tournamentTeamData;

        public TeamTournament()
        {
            _tournamentTeamData = new Dictionary<int, T>();
        }

        /// <summary>
        /// Looks up the record of the player's team by team.teamId, not by the player. Teammates
        /// therefore share one participant. Returns null when the key is missing or holds a
        /// removal's null.
        /// </summary>
        public override ITournamentParticipant GetParticipantForPlayer(TankPlayer player)
        {
            T data;
            if (_tournamentTeamData.TryGetValue(player.team.teamId, out data))
            {
                return data;
            }

            return null;
        }

        public override ITournamentParticipant GetParticipantForPlayer(TankPlayer.TankPlayerReference player)
        {
            T data;
            if (_tournamentTeamData.TryGetValue(player.team.teamId, out data))
            {
                return data;
            }

            return null;
        }

        /// <summary>
        /// Reading this tournament's state from the network is the point where it starts to follow
        /// team records created, destroyed or re-ranked on this side.
        /// </summary>
        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            base.DeserializeNetworkState(reader, messageDelay);

            TournamentTeamData<T>.onParticipantDataCreatedClient += OnTournamentTeamDataCreatedClient;
            TournamentTeamData<T>.onParticipantDataDestroyedClient += OnTournamentTeamDataDestroyedClient;
            TournamentTeamData<T>.onParticipantRankUpdatedClient += OnTournamentTeamDataRankUpdatedClient;
        }

        protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
        {
            // The base removal runs first, and then the three client handlers attached in
            // DeserializeNetworkState are detached.
            base.DeserializeNetworkRemovalData(reader, messageDelay);

            TournamentTeamData<T>.onParticipantDataCreatedClient -= OnTournamentTeamDataCreatedClient;
            TournamentTeamData<T>.onParticipantDataDestroyedClient -= OnTournamentTeamDataDestroyedClient;
            TournamentTeamData<T>.onParticipantRankUpdatedClient -= OnTournamentTeamDataRankUpdatedClient;
        }

        /// <summary>
        /// A tournament destroyed with its world (the scene unloading) lets go of the static events
        /// it listens to, which would otherwise call it from the next world.
        /// </summary>
        protected void OnDestroy()
        {
            TankPlayerTeam.onTeamAdded -= OnTeamAdded;
            TankPlayerTeam.onTeamRemoved -= OnTeamRemoved;

            TournamentTeamData<T>.onParticipantScoreChangedServer -= OnTournamentTeamDataScoreChangedServer;
            TournamentTeamData<T>.onParticipantDataCreatedClient -= OnTournamentTeamDataCreatedClient;
            TournamentTeamData<T>.onParticipantDataDestroyedClient -= OnTournamentTeamDataDestroyedClient;
            TournamentTeamData<T>.onParticipantRankUpdatedClient -= OnTournamentTeamDataRankUpdatedClient;
        }

        protected override void OnBeginTournament()
        {
            // Subscribing before the loop means teams added after the start also get records
            // through the same OnTeamAdded path.
            TankPlayerTeam.onTeamAdded += OnTeamAdded;
            TankPlayerTeam.onTeamRemoved += OnTeamRemoved;

            TournamentTeamData<T>.onParticipantScoreChangedServer += OnTournamentTeamDataScoreChangedServer;

            // Creates a record for each team present at the start.
            for (int i = 0; i < TankPlayerTeam.teamCount; i++)
            {
                OnTeamAdded(TankPlayerTeam.GetTeam(i));
            }
        }

        /// <summary>
        /// Removal stays subscribed so teams removed after the end still have their records
        /// destroyed. Only OnClearTournament stops that.
        /// </summary>
        protected override void OnEndTournament()
        {
            TankPlayerTeam.onTeamAdded -= OnTeamAdded;

            TournamentTeamData<T>.onParticipantScoreChangedServer -= OnTournamentTeamDataScoreChangedServer;
        }
        
        /// <summary>
        /// Removal is unsubscribed first, then each current team's record is destroyed through
        /// OnTeamRemoved. Teams whose slot is already null are skipped.
        /// </summary>
        protected override void OnClearTournament()
        {
            TankPlayerTeam.onTeamRemoved -= OnTeamRemoved;

            for (int i = 0; i < TankPlayerTeam.teamCount; i++)
            {
                OnTeamRemoved(TankPlayerTeam.GetTeam(i));
            }
        }

        /// <summary>
        /// Creates and registers a networked record, stores it under the team's id index, gives the
        /// team the record's rank visibility provider and adds it as a tournament participant.
        /// </summary>
        protected void OnTeamAdded(TankPlayerTeam team)
        {
            T data = TournamentTeamData<T>.CreateTeamData(team);
            _tournamentTeamData[team.id.index] = data;
            team.AddVisibilityProvider(data.rankVisiblityProvider);

            AddTournamentParticipant(data);
        }

        protected void OnTeamRemoved(TankPlayerTeam team)
        {
            T data;
            // An earlier removal leaves the key with a null value.
            if (_tournamentTeamData.TryGetValue(team.id.index, out data) && data != null)
            {
                // Undoes OnTeamAdded in reverse. It takes back the provider and destroys the
                // record, which lets subclasses unhook team events. It then nulls the slot rather
                // than deleting the key and drops the participant.
                team.RemoveVisibilityProvider(data.rankVisiblityProvider);
                TournamentTeamData<T>.DestroyTeamData(data, team);
                _tournamentTeamData[team.id.index] = null;

                RemoveTournamentParticipant(data);
            }
        }

        /// <summary>
        /// Raised only after the server stores a new score, so each accepted change triggers one
        /// rank update.
        /// </summary>
        protected void OnTournamentTeamDataScoreChangedServer(T data)
        {
            UpdateTournamentParticipantRank(data);
        }
        
        protected void OnTournamentTeamDataCreatedClient(T data)
        {
            // Stores the record under its own index and replaces any earlier entry for that team,
            // before the base tournament is told.
            _tournamentTeamData[data.index] = data;

            OnParticipantDataCreatedClient(data);
        }

        protected void OnTournamentTeamDataDestroyedClient(T data)
        {
            // Mirrors server-side removal by nulling the slot instead of deleting the key.
            _tournamentTeamData[data.index] = null;

            OnParticipantDataDestroyedClient(data);
        }

        protected void OnTournamentTeamDataRankUpdatedClient(T data, int oldRank)
        {
            // oldRank is the value held before the message, so the base can compare it with
            // data.rank.
            OnParticipantRankUpdatedClient(data, oldRank);
        }
    }
}
