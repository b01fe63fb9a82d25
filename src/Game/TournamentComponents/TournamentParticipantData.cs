/*
 * Networked base for a tournament participant's rank and score. Only the server changes them,
 * through the property setters, and each change queues a reliable, sequenced message keyed by the
 * record's id. Receivers get the full state when the record is deserialized and then apply the
 * queued messages through delayed handlers. Static events tell tournaments when a record appears,
 * disappears or changes rank on the receiving side, and when a score changes on the server.
 */
using UnityEngine;
using System;
using Utilities.Networking;

namespace Game.TournamentComponents
{
    /// <summary>
    /// Carries a participant's new rank as a single byte, so only ranks 0 to 255 arrive unchanged.
    /// </summary>
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class UpdateParticipantRank : NetworkWorldIdMessage<UpdateParticipantRank>
    {
        public byte rank;
    
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(rank);
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            rank = reader.ReadByte();
        }
    }

    /// <summary>
    /// Carries a participant's new score as a 16-bit short, so only scores from -32768 to 32767
    /// arrive unchanged.
    /// </summary>
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class UpdateParticipantScore : NetworkWorldIdMessage<UpdateParticipantScore>
    {
        public short score;
    
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(score);
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            score = reader.ReadShort();
        }
    }

    /// <summary>
    /// Reports every connection as visible.
    /// </summary>
    public class TournamentVisibilityProvider : INetworkWorldConnectionVisibilityProvider
    {
        bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
        {
            return true;
        }
    }
    
    public abstract class TournamentParticipantData<T> : NetworkWorldConnectionVisibleObject<T>, ITournamentParticipant where T : TournamentParticipantData<T>, new()
    {
        /// <summary>
        /// Raised on the server after the score setter stores a new value. Tournaments use it to
        /// re-rank.
        /// </summary>
        public static Action<T> onParticipantScoreChangedServer;

        /// <summary>
        /// Raised on the receiving side after a record's full state has been read, and after its
        /// removal data has been read.
        /// </summary>
        public static Action<T> onParticipantDataCreatedClient;
        public static Action<T> onParticipantDataDestroyedClient;
    
        /// <summary>
        /// The second argument is the rank held before the update.
        /// </summary>
        public static Action<T, int> onParticipantRankUpdatedClient;

        /// <summary>
        /// Created in the constructor with this record and added to the record's own visibility
        /// providers. Tournaments also give it to the player or team.
        /// </summary>
        public TournamentParticipantRankVisibilityProvider rankVisiblityProvider { get; protected set; }
    
        private NetworkWorldIdMessageHandlerDelayed<UpdateParticipantRank> _updateRankMessageHandler;
        private NetworkWorldIdMessageHandlerDelayed<UpdateParticipantScore> _updateScoreMessageHandler;

        /// <summary>
        /// Sent as a byte in both the message and the full state, so a rank of 300 would not arrive
        /// as 300.
        /// </summary>
        private int _rank;
        public int rank
        {
            get
            {
                return _rank;
            }

            // Equal values are ignored, and off the server the setter does nothing. On the server
            // the value is stored and a rank message is queued. No local event fires here.
            set
            {
                if (_rank == value)
                    return;

                if (NetworkTransportManager.instance.isServer)
                {    
                    _rank = value;
                    _updateRankMessageHandler.QueueMessage().rank = (byte)_rank;
                }
            }
        }

        private int _score;
        public int score
        {
            get
            {
                return _score;
            }

            // Does nothing when there is no active tournament, when it is finished, when the value
            // is equal, or when off the server. Example: a KD record at 3 doing score++ stores 4,
            // queues a message carrying 4, then raises onParticipantScoreChangedServer so the
            // tournament re-ranks.
            protected set
            {
                if (Tournament.activeTournament == null || Tournament.activeTournament.finished || _score == value)
                    return;

                if (NetworkTransportManager.instance.isServer)
                {
                    _score = value;
                    _updateScoreMessageHandler.QueueMessage().score = (short)_score;

                    if (onParticipantScoreChangedServer != null)
                        onParticipantScoreChangedServer(this as T);
                }
            }
        }

        public abstract string name { get; }
        public abstract int index { get; }

        /// <summary>
        /// Both message handlers are bound to this record's id, and the record is given its own
        /// rank provider at creation.
        /// </summary>
        public TournamentParticipantData()
        {
            rankVisiblityProvider = new TournamentParticipantRankVisibilityProvider(this);
            _updateRankMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateParticipantRank>(id, OnUpdateRankMessageReceived);
            _updateScoreMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateParticipantScore>(id, OnUpdateScoreMessageReceived);

            AddVisibilityProvider(rankVisiblityProvider);
        }

        /// <summary>
        /// Writes rank as a byte then score as a short. DeserializeNetworkState reads them in the
        /// same order and width. Subclasses write their own reference before calling this.
        /// </summary>
        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write((byte)_rank);
            writer.Write((short)_score);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            // Assigns the fields directly, bypassing the setters, so no message is queued and no
            // server event fires.
            _rank = reader.ReadByte();
            _score = reader.ReadShort();

            // Raised only after rank and score are set, so listeners see complete values.
            if (onParticipantDataCreatedClient != null)
                onParticipantDataCreatedClient(this as T);
        }

        protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
        {
            base.DeserializeNetworkRemovalData(reader, messageDelay);

            if (onParticipantDataDestroyedClient != null)
                onParticipantDataDestroyedClient(this as T);
        }
                                  
        /// <summary>
        /// Keeps the previous rank so listeners can tell the move, for example from 3 to 1.
        /// </summary>
        protected void OnUpdateRankMessageReceived(UpdateParticipantRank message, float timeSinceMessageReceived)
        {
            int oldRank = _rank;
            _rank = message.rank;

            if (onParticipantRankUpdatedClient != null)
                onParticipantRankUpdatedClient(this as T, oldRank);
        }

        protected void OnUpdateScoreMessageReceived(UpdateParticipantScore message, float timeSinceMessageReceived)
        {
            // Changes only the stored value, with no event raised on the receiving side.
            _score = message.score;
        }

        /// <summary>
        /// Forwards the network world's creation to the base class's static setup.
        /// </summary>
        public static void OnNetworkWorldCreated()
        {
            InitializeStaticVariables();
        }

        public static void OnNetworkWorldDestroyed()
        {
            // Forwards the network world's destruction to the base class's static teardown.
            DestroyStaticVariables();
        }
    }
}
