/*
 * Encodes positions relative to the centre of a grid cell, with one cell tracked per connection.
 * On the server, UpdateConnectionCenter moves a connection's cell when the tracked position leaves
 * it. It then bumps a 4-bit centre id and sends a reliable UpdateCenterMessage with the cell
 * offset. The client applies that offset and keeps the previous centre. Because each packet
 * carries a centre id, ReadAndSetState can decode positions written against either the new or the
 * old centre. Both sides start at cell (0, 0) with id 0, so the states match until the first move.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Utilities.Networking
{
    /// <summary>
    /// Center provider to handle a simple grid based zone finding.
    /// </summary>
    public class NetworkWorldCenterProviderGrid : NetworkWorldId.NetworkWorldCenterProviderInternal
    {
        /// <summary>
        /// Highest centre id; GetPreviousCenterId wraps to it from 0.
        /// </summary>
        public const int centerIdArraySize = 15;
        
        /// <summary>
        /// Bit widths for relative positions, centre ids (0 to 15) and single-cell offsets.
        /// </summary>
        protected const int positionBits = 12;
        protected const int centerIdBits = 4;
        protected const int nearbyCenterBits = 3;

        public GridVisibilitySettings settings;
        
        /// <summary>
        /// Server side: each connection's cell and centre id, keyed by connection id.
        /// </summary>
        protected Dictionary<int, ConnectionCenterState> _connectionCenters;
        protected float _gridSpaceSizeConversion;
        protected float _updateRange;
        protected Vector2 _positionClampOffset;
        /// <summary>
        /// Client side: current is the newest centre, previous is the one before it, and active is
        /// the one the packet being read refers to.
        /// </summary>
        protected ConnectionCenterState _currentCenterState;
        protected ConnectionCenterState _previousCenterState;
        protected ConnectionCenterState _activeCenterState;
        /// <summary>
        /// Message to synchronize center adjustment messages with all clients.
        /// </summary>
        protected UpdateCenterMessage _updateCenterMessage;
        
        protected void Awake()
        {
            _connectionCenters = new Dictionary<int, ConnectionCenterState>(100);
            _updateCenterMessage = new UpdateCenterMessage(this, OnUpdateCenterMessageReceived);
            // Example: updateRange 1 and gridSpaceSize 10 give (1 * 2 + 1) * 10 * 0.5 = 15,
            // covering the current cell plus one cell on each side of its centre.
            _updateRange = (settings.updateRange * 2 + 1) * settings.gridSpaceSize * 0.5f;
            _gridSpaceSizeConversion = 1f / settings.gridSpaceSize;
        }

        #region Overridden Functions

        /// <summary>
        /// Written as an offset from the connection's cell centre, passed with _updateRange and
        /// positionBits.
        /// </summary>
        protected override void WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position)
        {
            writer.Write(position - GetGridSpaceCenter(_connectionCenters[connection.id].center), _updateRange,
                positionBits, true);
        }

        /// <summary>
        /// Decoded against the active centre chosen by ReadAndSetState or ClearState.
        /// </summary>
        protected override Vector2 ReadPosition(BitReader reader)
        {
            return GetGridSpaceCenter(_activeCenterState.center) + reader.ReadVector2(_updateRange, positionBits, true);
        }

        protected override void WriteState(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(_connectionCenters[connection.id].centerId, centerIdBits, false);
        }

        protected override void WritePreviousState(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(GetPreviousCenterId(_connectionCenters[connection.id].centerId), centerIdBits, false);
        }

        /// <summary>
        /// Accepts the current or the previous centre id, so packets sent before a centre update
        /// still decode. Any other id returns false.
        /// </summary>
        protected override bool ReadAndSetState(BitReader reader)
        {
            int centerId = reader.ReadInt(centerIdBits, false);
            if (centerId == _currentCenterState.centerId)
            {
                _activeCenterState = _currentCenterState;
                return true;
            }

            if (centerId == _previousCenterState.centerId)
            {
                _activeCenterState = _previousCenterState;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets decoding to the newest centre.
        /// </summary>
        protected override void ClearState()
        {
            _activeCenterState = _currentCenterState;
        }

        /// <summary>
        /// A new connection starts at cell (0, 0) with id 0, matching the client's default state.
        /// </summary>
        protected override void AddConnection(NetworkTransportConnection connection)
        {
            _connectionCenters.Add(connection.id, new ConnectionCenterState());
        }

        protected override void RemoveConnection(NetworkTransportConnection connection)
        {
            _connectionCenters.Remove(connection.id);
        }

        /// <summary>
        /// Server side; returns true when the connection's cell changed and the client was told.
        /// </summary>
        protected override bool UpdateConnectionCenter(NetworkWorldConnectionInfo connectionInfo)
        {
            ShortVector2 center = GetGridSpace(GetPositionForConnection(connectionInfo.connection));
            ConnectionCenterState centerState = _connectionCenters[connectionInfo.connection.id];
            // Peer Has Changed Grid Space
            if (centerState.center != center)
            {
                // The offset is taken before the stored centre changes. ConnectionCenterState is a
                // struct, so the updated copy must be written back into the dictionary.
                _updateCenterMessage.relativeCenter = center - centerState.center;
                centerState.center = center;
                centerState.centerId = IncrementCenterId(centerState.centerId);
                _connectionCenters[connectionInfo.connection.id] = centerState;
                
                // Send Sync Center Message
                _updateCenterMessage.Send(connectionInfo.connection);
                return true;
            }

            return false;
        }

        protected override Vector2 GetConnectionCenter(NetworkTransportConnection connection)
        {
            return GetGridSpaceCenter(_connectionCenters[connection.id].center);
        }

        /// <summary>
        /// Update Center Id's
        /// </summary>
        /// <param name="message"></param>
        protected void OnUpdateCenterMessageReceived(UpdateCenterMessage message)
        {
            // Mirrors the server step: the old state becomes previous, then the offset and an id
            // bump are applied.
            _previousCenterState = _currentCenterState;
            _currentCenterState.center += message.relativeCenter;
            _currentCenterState.centerId = IncrementCenterId(_currentCenterState.centerId);
            _activeCenterState = _currentCenterState;
        }

        /// <summary>
        /// Example: gridSpaceSize 10 maps (-3, 25) to cell (-1, 2); flooring keeps negative
        /// positions in the cell below zero.
        /// </summary>
        protected ShortVector2 GetGridSpace(Vector2 position)
        {
            return new ShortVector2(Mathf.FloorToInt(position.x * _gridSpaceSizeConversion),
                Mathf.FloorToInt(position.y * _gridSpaceSizeConversion));
        }

        /// <summary>
        /// Example: cell (-1, 2) with size 10 has its centre at (-5, 25).
        /// </summary>
        protected Vector2 GetGridSpaceCenter(ShortVector2 gridSpace)
        {
            return new Vector2((gridSpace.x + 0.5f) * settings.gridSpaceSize,
                (gridSpace.y + 0.5f) * settings.gridSpaceSize);
        }

        /// <summary>
        /// Wraps within 4 bits: 15 becomes 0.
        /// </summary>
        protected int IncrementCenterId(int centerId)
        {
            centerId++;
            if (centerId >= 1 << centerIdBits)
            {
                centerId = 0;
            }

            return centerId;
        }
        
        /// <summary>
        /// Inverse of IncrementCenterId: 0 becomes 15.
        /// </summary>
        protected int GetPreviousCenterId(int centerId)
        {
            centerId--;
            if (centerId < 0)
            {
                centerId = centerIdArraySize;
            }

            return centerId;
        }

        /// <summary>
        /// Draws a 20 by 20 cell grid centred on the origin in the editor.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        protected void OnDrawGizmos()
        {
            if (settings == null)
            {
                return;
            }

            int gridSpaceViewRangeX = 20;
            int gridSpaceViewRangeY = 20;
            Gizmos.color = Color.red;
            Vector2 start = new Vector2(gridSpaceViewRangeX * settings.gridSpaceSize * -0.5f,
                gridSpaceViewRangeY * settings.gridSpaceSize * -0.5f);
            for (int i = 0; i <= gridSpaceViewRangeX; i++)
            {
                float target = start.y + i * settings.gridSpaceSize;
                Gizmos.DrawLine(new Vector3(target, start.y), new Vector3(target, -start.y));
            }

            for (int i = 0; i <= gridSpaceViewRangeY; i++)
            {
                float target = start.y + i * settings.gridSpaceSize;
                Gizmos.DrawLine(new Vector3(start.x, target), new Vector3(-start.x, target));
            }
        }
        
        #endregion

        /// <summary>
        /// Sent reliably and in order, so the client's id bumps stay in step with the server's.
        /// </summary>
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        protected class UpdateCenterMessage : NetworkTransportMessageReceiveClient<UpdateCenterMessage>
        {
            public ShortVector2 relativeCenter;
            
            protected NetworkWorldCenterProviderGrid _centerProvider;
            
            public UpdateCenterMessage(NetworkWorldCenterProviderGrid centerProvider, Action<UpdateCenterMessage> readCallback) : base(readCallback)
            {
                _centerProvider = centerProvider;
            }
            
            #region Functions
            
            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
                // Single-cell moves use a flag plus two 3-bit signed values; larger jumps write
                // full shorts.
                if (Mathf.Abs(relativeCenter.x) <= 1 && Mathf.Abs(relativeCenter.y) <= 1)
                {
                    writer.Write(true);
                    writer.Write(relativeCenter.x, nearbyCenterBits, true);
                    writer.Write(relativeCenter.y, nearbyCenterBits, true);
                }
                else
                {
                    writer.Write(false);
                    writer.Write(relativeCenter.x);
                    writer.Write(relativeCenter.y);
                }
            }

            /// <summary>
            /// Reads the same flag to pick the short or the full form.
            /// </summary>
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
                if (reader.ReadBool())
                {
                    relativeCenter = new ShortVector2(reader.ReadShort(nearbyCenterBits, true),
                        reader.ReadShort(nearbyCenterBits, true));
                }
                else
                {
                    relativeCenter = new ShortVector2(reader.ReadShort(), reader.ReadShort());
                }
            }
            
            #endregion
        }

        /// <summary>
        /// A cell and its 4-bit centre id.
        /// </summary>
        protected struct ConnectionCenterState
        {
            public ShortVector2 center;
            public int centerId;
        }
    }
}
