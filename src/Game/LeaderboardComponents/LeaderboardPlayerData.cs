/*
 * Ties a leaderboard entry to a TankPlayer on the server and carries a reference to that player to
 * clients. CreatePlayerData makes the networked item, and OnCreated then registers the player as a
 * visibility provider, stores a reference to it and subscribes to its star changes.
 * DestroyPlayerData undoes these steps in OnDestroyed before it destroys the item. The display
 * properties read through the stored reference, and serialization puts that reference ahead of the
 * base rank and score.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.LeaderboardComponents
{
    public abstract class LeaderboardPlayerData<T> : LeaderboardParticipantData<T>, ILeaderboardParticipant
        where T : LeaderboardPlayerData<T>, new()
    {
        //Server
        public static T CreatePlayerData(TankPlayer player)
        {
            T retVal = CreateItem(null);
            // OnCreated runs on the new item, which is returned as T through the generic
            // constraint.
            retVal.OnCreated(player);

            return retVal;
        }

        public static void DestroyPlayerData(T data, TankPlayer player)
        {
            data.OnDestroyed(player);
            DestroyItem(data);
        }


        protected TankPlayer.TankPlayerReference _player;

        public override string name
        {
            get { return _player.name; }
        }

        public override int stars
        {
            get { return _player.stars; }
        }

        public override int index
        {
            get { return _player.playerId; }
        }

        public override Sprite icon
        {
            get { return _player.team.icon; }
        }

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            // The player reference goes first so the client can rebuild it before the base state
            // is read.
            TankPlayer.SerializeTankPlayerReference(writer, _player);
            base.SerializeNetworkState(writer, connection);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            // Read before the base state, so _player is already set when the base raises
            // onParticipantDataCreatedClient.
            _player = TankPlayer.DeserializeTankPlayerReference(reader);
            base.DeserializeNetworkState(reader, messageDelay);
        }

        protected virtual void OnCreated(TankPlayer player)
        {
            AddVisibilityProvider(player);
            _player = new TankPlayer.TankPlayerReference(player);

            // Star changes reuse the score event, so server listeners update on stars as well as
            // on score.
            player.onStarsChanged += OnPlayerStarsChanged;
        }

        protected virtual void OnDestroyed(TankPlayer player)
        {
            RemoveVisibilityProvider(player);
            // Cleared so the name, stars, index and icon no longer resolve to the removed player.
            _player = TankPlayer.TankPlayerReference.nullReference;

            // Must get the same player that was passed to OnCreated, or that player keeps calling
            // this handler.
            player.onStarsChanged -= OnPlayerStarsChanged;
        }

        protected void OnPlayerStarsChanged()
        {
            if (onParticipantScoreChangedServer != null)
                onParticipantScoreChangedServer((T)this);
        }
    }
}
