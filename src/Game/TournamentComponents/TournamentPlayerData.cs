/*
 * Per-player participant record tied to a TankPlayer through a player reference. The static
 * factory creates the networked item and then calls OnCreated. The matching destroy calls
 * OnDestroyed before the item goes. The player reference is written ahead of rank and score, so a
 * receiving record knows its player before the creation event fires.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TournamentComponents
{
    public abstract class TournamentPlayerData<T> : TournamentParticipantData<T>, ITournamentParticipant where T : TournamentPlayerData<T>, new()
    {
        /// <summary>
        /// Set in OnCreated on the creating side and read from the network elsewhere. Reset to
        /// nullReference in OnDestroyed.
        /// </summary>
        protected TankPlayer.TankPlayerReference _player;

        public static T CreatePlayerData(TankPlayer player)
        {
            // The item is created first. OnCreated then ties it to the player, and subclasses
            // extend OnCreated to hook player events.
            T participant = CreateItem(null);
            participant.OnCreated(player);

            return participant;
        }

        public static void DestroyPlayerData(T data, TankPlayer player)
        {
            // OnDestroyed runs before DestroyItem so subclasses can unhook events while the item
            // still exists.
            data.OnDestroyed(player);
            DestroyItem(data);
        }

        public override string name
        {
            get
            {
                return _player.name;
            }
        }

        /// <summary>
        /// Used as the dictionary key on the receiving side of PlayerTournament.
        /// </summary>
        public override int index
        {
            get
            {
                return _player.playerId;
            }
        }

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            // The reference goes first, matching DeserializeNetworkState, which reads it before
            // the base reads rank and score and raises the creation event.
            TankPlayer.SerializeTankPlayerReference(writer, _player);
            base.SerializeNetworkState(writer, connection);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            _player = TankPlayer.DeserializeTankPlayerReference(reader);
            base.DeserializeNetworkState(reader, messageDelay);
        }

        protected virtual void OnCreated(TankPlayer player)
        {
            // The player itself is added as a visibility provider for this record, and OnDestroyed
            // removes it.
            AddVisibilityProvider(player);
            _player = new TankPlayer.TankPlayerReference(player);
        }

        protected virtual void OnDestroyed(TankPlayer player)
        {
            RemoveVisibilityProvider(player);
            _player = TankPlayer.TankPlayerReference.nullReference;
        }
    }
}
