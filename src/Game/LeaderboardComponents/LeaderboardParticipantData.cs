/*
 * Keeps a leaderboard participant's rank and score, which only the server changes and clients
 * copy. On the server, the rank and score setters ignore unchanged values and calls made off the
 * server. Otherwise they store the value and queue a delayed message to clients, and a score
 * change also raises onParticipantScoreChangedServer. On a client, the first network state fills
 * both values and raises onParticipantDataCreatedClient. Later messages overwrite the values, a
 * rank message raises onParticipantRankUpdatedClient with the old rank, and removal raises
 * onParticipantDataDestroyedClient. Subclasses supply the name, stars, index and icon.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using Utilities.Networking;

namespace Game.LeaderboardComponents
{
    public abstract class LeaderboardParticipantData<T> : NetworkWorldConnectionVisibleObject<T>, ILeaderboardParticipant
        where T : LeaderboardParticipantData<T>, new()
    {
		#region Server
		/// <summary>
		/// Raised on the server after score takes a new value; LeaderboardPlayerData also raises it
		/// when its player's stars change, so it can fire while the score stays the same.
		/// </summary>
		public static Action<T> onParticipantScoreChangedServer;
		#endregion
		#region Client
		public static Action<T> onParticipantDataCreatedClient;
		public static Action<T> onParticipantDataDestroyedClient;
		/// <summary>
		/// The int argument is the rank this participant held before the update message was
		/// applied.
		/// </summary>
		public static Action<T, int> onParticipantRankUpdatedClient;
		#endregion

		#region Messages
		private NetworkWorldIdMessageHandlerDelayed<UpdateParticipantRank> _updateRankMessageHandler;
		private NetworkWorldIdMessageHandlerDelayed<UpdateParticipantScore> _updateScoreMessageHandler;
        #endregion

        //Common to both server and clients
        public static void OnNetworkWorldCreated()
        {
            InitializeStaticVariables();
        }

        public static void OnNetworkWorldDestroyed()
        {
            DestroyStaticVariables();
        }


        private int _rank;
        private int _score;

        public abstract string name { get; }
        public abstract int stars { get; }
        public abstract int index { get; }
        public abstract Sprite icon { get; }


        /// <summary>
        /// Provides visibility of the rank
        /// </summary>
        public LeaderboardParticipantRankVisibilityProvider rankVisiblityProvider { get; protected set; }

        /// <summary>
        /// The current rank of the player
        /// </summary>
        public int rank
        {
            get { return _rank; }

            //only allowed to set rank on the server
            set
            {
                //Early return if no change
                if (_rank == value)
                    return;

                // The unchanged check runs first, so on a client any set is dropped silently and
                // the value stays whatever the server last sent.
                if (!NetworkTransportManager.instance.isServer)
                    return;

                _rank = value;
                // Clients receive the rank as a single byte, so only values 0 to 255 arrive
                // intact; the server keeps the full int.
                _updateRankMessageHandler.QueueMessage().rank = (byte)_rank;
            }
        }

        /// <summary>
        /// The score of the player
        /// </summary>
        public int score
        {
            get { return _score; }
            protected set
            {
                //Early return if no change
                if (_score == value)
                    return;

                //only allowed to set score on the server
                if (!NetworkTransportManager.instance.isServer)
                    return;

                _score = value;
                // Sent as a short, so clients receive only values from -32768 to 32767 intact.
                _updateScoreMessageHandler.QueueMessage().score = (short)_score;

                if (onParticipantScoreChangedServer != null)
                    onParticipantScoreChangedServer((T)this);
            }
        }

        public LeaderboardParticipantData()
        {
            rankVisiblityProvider = new LeaderboardParticipantRankVisibilityProvider(this);
            // Both handlers are built with this object's id and pass each received update to the
            // matching On...MessageReceived method below.
            _updateRankMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateParticipantRank>(id, OnUpdateRankMessageReceived);
            _updateScoreMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateParticipantScore>(id, OnUpdateScoreMessageReceived);

            AddVisibilityProvider(rankVisiblityProvider);
        }

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            // The rank byte comes first, then the score short; DeserializeNetworkState must read
            // them in this same order.
            writer.Write((byte)_rank);
            writer.Write((short)_score);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            _rank = reader.ReadByte();
            _score = reader.ReadShort();

            // Raised only after both values are read, so listeners see the initial rank and score.
            if (onParticipantDataCreatedClient != null)
                onParticipantDataCreatedClient((T)this);
        }

        protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
        {
            base.DeserializeNetworkRemovalData(reader, messageDelay);

            //Fire events
            if (onParticipantDataDestroyedClient != null)
                onParticipantDataDestroyedClient((T)this);
        }

        #region Client Messages
        protected void OnUpdateRankMessageReceived(UpdateParticipantRank message, float timeSinceMessageReceived)
        {
            // Kept before the overwrite so that listeners can compare the old rank with the new
            // one.
            int oldRank = _rank;

            _rank = message.rank;

            //Fire event
            if (onParticipantRankUpdatedClient != null)
                onParticipantRankUpdatedClient((T)this, oldRank);
		}

        protected void OnUpdateScoreMessageReceived(UpdateParticipantScore message, float timeSinceMessageReceived)
        {
            // No client event follows a score update; code that reads score sees the new value on
            // its next read.
            _score = message.score;
        }
        #endregion
    }
}
