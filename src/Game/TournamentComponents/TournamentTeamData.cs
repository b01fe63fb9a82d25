/*
 * Per-team participant record tied to a TankPlayerTeam through a team reference. The static
 * factory creates the networked item and then calls OnCreated. The matching destroy calls
 * OnDestroyed before the item goes. The team reference is written ahead of rank and score, so a
 * receiving record knows its team before the creation event fires.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TournamentComponents
{
    public abstract class TournamentTeamData<T> : TournamentParticipantData<T>, ITournamentParticipant where T : TournamentTeamData<T>, new()
    {
        /// <summary>
        /// Set in OnCreated on the creating side and read from the network elsewhere. Reset to
        /// nullReference in OnDestroyed.
        /// </summary>
        protected TankPlayerTeam.TankPlayerTeamReference _team;

        public static T CreateTeamData(TankPlayerTeam team)
        {
            // The item is created first. OnCreated then ties it to the team, and subclasses extend
            // OnCreated to hook team events.
            T participant = CreateItem(null);
            participant.OnCreated(team);

            return participant;
        }

        public static void DestroyTeamData(T data, TankPlayerTeam team)
        {
            // OnDestroyed runs before DestroyItem so subclasses can unhook team events while the
            // item still exists.
            data.OnDestroyed(team);
            DestroyItem(data);
        }

        public override string name
        {
            get
            {
                return _team.name;
            }
        }

        /// <summary>
        /// Used as the dictionary key on the receiving side of TeamTournament, and matches the
        /// teamId used for player lookups.
        /// </summary>
        public override int index
        {
            get
            {
                return _team.teamId;
            }
        }

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            // The reference goes first, matching DeserializeNetworkState, which reads it before
            // the base reads rank and score and raises the creation event.
            TankPlayerTeam.SerializeTankPlayerTeamReference(writer, _team);
            base.SerializeNetworkState(writer, connection);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            _team = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
            base.DeserializeNetworkState(reader, messageDelay);
        }

        protected virtual void OnCreated(TankPlayerTeam team)
        {
            // The team itself is added as a visibility provider for this record, and OnDestroyed
            // removes it.
            AddVisibilityProvider(team);
            _team = new TankPlayerTeam.TankPlayerTeamReference(team);
        }

        protected virtual void OnDestroyed(TankPlayerTeam team)
        {
            RemoveVisibilityProvider(team);
            _team = TankPlayerTeam.TankPlayerTeamReference.nullReference;
        }
    }
}
