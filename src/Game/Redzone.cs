/*
 * Runs a shrinking play area over sectors ranked outward from a center control point, and answers
 * static queries about which control points and spawn points are usable. The server or host picks
 * a random center in Awake. Each Update it recomputes how many leading sectors stay open, closes
 * one sector per sectorCloseTime while more remain than that target, and moves the center when its
 * control point goes inactive. Changes are queued as UpdateState messages that clients apply, so
 * both sides derive sector states through UpdateActiveSectors. On the server, Closed sectors
 * damage the tanks inside them on a fixed tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;
using Utilities.Networking;

namespace Game
{
    public class Redzone : NetworkWorldAlwaysVisibleMonoBehaviour
    {
        /// <summary>
        /// Raised at the end of every UpdateActiveSectors, after the available spawn points have
        /// been rebuilt.
        /// </summary>
        public static Action onSpawnPointsChanged;

        /// <summary>
        /// Set by the latest Awake. The static queries read it, and GetSector dereferences it
        /// without a null check, so GetSector needs a live instance.
        /// </summary>
        private static Redzone _instance;
        
        [Header("Gameplay Settings")]
        public FloatRange mapPercentageRange = new FloatRange(0.1f, 1f);
        /// <summary>
        /// Upper end of the player-count span passed to Mathf.InverseLerp with minPlayers. Counts
        /// outside the span are clamped.
        /// </summary>
        public int maxPlayers = 64;
        /// <summary>
        /// Seconds each sector spends closing before it is dropped from the counted sectors. It is
        /// also the length of that sector's countdown flash.
        /// </summary>
        public float sectorCloseTime = 10f;
        /// <summary>
        /// PopulateControlPoints keeps adding control points beyond the open area until at least
        /// this many are available.
        /// </summary>
        public int minConnectedControlPoints = 3;
        /// <summary>
        /// Closed sectors deal damageTickAmount to each tank inside at most once per
        /// damageTickInterval seconds. For example, 20 every 0.2 s is up to 100 damage per second.
        /// </summary>
        public float damageTickInterval = 0.2f;
        public int damageTickAmount = 20;
        /// <summary>
        /// Extra players added when testing whether the target may shrink; see
        /// GetTargetSectorCount.
        /// </summary>
        public int reductionBuffer = 6;
        /// <summary>
        /// Indexed by RedzoneState.centerIndex. Each entry carries its play-area ranking and its
        /// control point.
        /// </summary>
        public ControlPointRedzoneSector[] controlPointSectors;
        /// <summary>
        /// Indexed by the byte entries of playAreaSectorIndices and by GetSector.
        /// </summary>
        public RedzoneSector[] sectors;
        public int minPlayers;
        /// <summary>
        /// When set, Update does nothing, the static Contains queries allow everything, and Start
        /// hides every sector on the server or host.
        /// </summary>
        public bool deactivated;

        [Header("Creation Settings")]
        public int targetSectors = 128;
        public float minSectorSizePercentage = 0.9f;
        public float sectorHeight = 0.1f;
        public Rect mapArea;
        public Material[] materials;
        public Color closingColor;
        public Color closedColor;

        /// <summary>
        /// The lowest-ranked non-open sector holding the local player's tank, or null. It is
        /// refreshed every Update on any peer that isn't a dedicated server.
        /// </summary>
        public static RedzoneSector localPlayerSector { get; private set; }
        
        /// <summary>
        /// Center and sector count from before the last center change; a centerIndex of -1 means
        /// there was none. UpdateActiveSectors uses it so that sectors already closed under the old
        /// center don't come back as Closing.
        /// </summary>
        private RedzoneState _previousState;
        private RedzoneState _currentState;
        /// <summary>
        /// How many leading sectors of the current center stay Open. Ranks from here up to
        /// _currentState.sectorCount are the ones still closing.
        /// </summary>
        private int _targetSectorCount;
        /// <summary>
        /// Seconds the boundary sector has been closing; ResetCurrentSectorClock sets it back to
        /// zero.
        /// </summary>
        private float _currentSectorClock;
        /// <summary>
        /// Empty until PopulateControlPoints runs, which happens on a center change or lazily in
        /// ContainsControlPoint.
        /// </summary>
        private HashSet<ControlPoint> _availableControlPoints;
        /// <summary>
        /// Spawn points of the Open sectors, rebuilt by UpdateActiveSectors.
        /// </summary>
        private HashSet<SpawnPoint> _availableSpawnPoints;
        private TankCollectionTrigger _tankCollectionTrigger;
        private float _lastDamageTickedTime;
        private NetworkWorldIdMessageHandlerDelayed<UpdateState> _updateStateMessageHandler;
        
        public static bool ContainsControlPoint(ControlPoint controlPoint)
        {
            // With no instance, or with the redzone deactivated, nothing is restricted.
            if (_instance == null || _instance.deactivated)
                return true;

            // The set is empty before it is first populated, so only the center's own control
            // point counts. Asking about that point fills the set for later calls. The server's
            // center switch also waits until this set is non-empty.
            if (_instance._availableControlPoints.Count == 0)
            {
                if (_instance.controlPointSectors[_instance._currentState.centerIndex].controlPoint == controlPoint)
                {
                    _instance.PopulateControlPoints();
                    return true;
                }

                return false;
            }

            return _instance._availableControlPoints.Contains(controlPoint);
        }

        public static bool ContainsSpawnPoint(SpawnPoint spawnPoint)
        {
            if (_instance == null || _instance.deactivated)
                return true;
            return _instance._availableSpawnPoints.Contains(spawnPoint);
        }

        /// <summary>
        /// Gives a sector's rank in the current center's play-area order. It returns false with
        /// rank 0 when no center is known yet or when the sector lies outside that play area.
        /// </summary>
        public static bool GetSectorRank(byte sectorIndex, out byte rank)
        {
            if (_instance == null || _instance._currentState.centerIndex < 0)
            {
                rank = 0;
                return false;
            }
            return _instance.controlPointSectors[_instance._currentState.centerIndex].playAreaSectorOrders.TryGetValue(sectorIndex, out rank);
        }

        /// <summary>
        /// Throws if there is no instance or if the index is past the end of the sectors array.
        /// </summary>
        public static RedzoneSector GetSector(byte sectorIndex)
        {
            return _instance.sectors[sectorIndex];
        }

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
            _updateStateMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateState>(id, OnUpdateStateMessageReceived);
            _availableControlPoints = new HashSet<ControlPoint>();
            _availableSpawnPoints = new HashSet<SpawnPoint>();

            // Sectors are initialized on every peer before any SetState call, because SetState
            // needs the trigger and property blocks created there.
            for (int i = 0; i < sectors.Length; i++)
                sectors[i].Initialize();

            // Clients stop here and take their state from the network.
            if (NetworkTransportManager.configuration.state == NetworkTransportManagerState.Client)
                return;

            // Lets a capture move the center right away instead of waiting for Update.
            ControlPoint.onControlPointCaptured += OnControlPointCaptured;

            // The center is chosen first, so the target counts that center's sectors.
            // _targetSectorCount is still 0, so Mathf.Min caps the lower bound at 0 and only the
            // player-count and active-point terms apply.
            _currentState = new RedzoneState(UnityEngine.Random.Range(0, controlPointSectors.Length), 0);
            // Starting sectorCount at the target means no sector is closing at first.
            _targetSectorCount = GetTargetSectorCount();
            _currentState.sectorCount = _targetSectorCount;
            // (-1, -1) marks "no previous center". It serializes as two zero bytes.
            _previousState = new RedzoneState(-1, -1);

            UpdateActiveSectors();
        }

        protected void Start()
        {
            if (NetworkTransportManager.configuration.state != NetworkTransportManagerState.Client && deactivated)
            {
                for (int i = 0; i < sectors.Length; i++)
                    sectors[i].gameObject.SetActive(false);
            }
        }

        protected void Update()
        {
            if (deactivated)
                return;
            
            for (int i = 0; i < sectors.Length; i++)
                sectors[i].PurgeEmptyTanks();

            // Runs on clients and on the host; a dedicated server has no local player.
            if (NetworkTransportManager.configuration.state != NetworkTransportManagerState.Server)
                UpdateLocalPlayerTargetSector();
            
            if (NetworkTransportManager.configuration.state == NetworkTransportManagerState.Client)
                return;
            
            // Snapshots used to detect whether anything changed this frame and needs to be sent.
            RedzoneState lastState = _currentState;
            RedzoneState lastPreviousState = _previousState;
            int lastTargetCount = _targetSectorCount;
            bool resetSectorClock = false;

            // Once the center's control point is inactive, the center moves to the first active
            // control point in array order. The new state starts with every play-area sector
            // counted, and SkipInactiveSectors then drops trailing sectors that are already
            // Closed.
            if (!controlPointSectors[_currentState.centerIndex].controlPoint.active && _availableControlPoints.Count > 0)
            {
                ControlPointRedzoneSector controlPointSector = null;
                
                for (int i = 0; i < controlPointSectors.Length; i++)
                {
                    if (controlPointSectors[i].controlPoint.active)
                    {
                        controlPointSector = controlPointSectors[i];
                        break;
                    }
                }
                    
                if (controlPointSector != null)
                {
                    _previousState = _currentState;
                    _currentState = new RedzoneState(controlPointSector.index, controlPointSector.playAreaSectorIndices.Length);
                    _targetSectorCount = GetTargetSectorCount();
                    SkipInactiveSectors();
                    PopulateControlPoints();
                    resetSectorClock = true;
                }
            }

            // Recomputed every frame, since the player count and the set of active control points
            // can change at any time.
            int currentTargetSectorCount = GetTargetSectorCount();

            if (currentTargetSectorCount != _targetSectorCount)
            {
                // A larger target reopens sectors at once by raising sectorCount.
                if (currentTargetSectorCount > _currentState.sectorCount)
                    _currentState.sectorCount = currentTargetSectorCount;

                // A smaller target starts a fresh countdown only when nothing was closing before.
                // If a sector was already closing, its clock keeps running.
                if (currentTargetSectorCount < _currentState.sectorCount &&
                      _targetSectorCount >= _currentState.sectorCount)
                {
                    resetSectorClock = true;
                }
                
                _targetSectorCount = currentTargetSectorCount;
            }
            
            // One sector closes per sectorCloseTime. For example, with 40 counted, a target of 37
            // and 10 s, the last three close after 10, 20 and 30 s, sooner if any already-Closed
            // sectors are skipped.
            if (_targetSectorCount < _currentState.sectorCount)
            {
                _currentSectorClock += Time.deltaTime;

                if (_currentSectorClock >= sectorCloseTime)
                {
                    _currentState.sectorCount--;
                    SkipInactiveSectors();
                    resetSectorClock = true;
                }
            }

            // The message is queued and filled, then the server applies the same state locally.
            // The clock reset comes after UpdateActiveSectors because SetState stops any flash, so
            // the countdown flash must start after the states are set.
            if (_currentState != lastState || _previousState != lastPreviousState || _targetSectorCount != lastTargetCount || resetSectorClock)
            {
                UpdateState updateStateMessage = _updateStateMessageHandler.QueueMessage();
                updateStateMessage.currentState = _currentState;
                updateStateMessage.previousState = _previousState;
                // The target travels as a single byte.
                updateStateMessage.targetCount = (byte)_targetSectorCount;
                updateStateMessage.resetSectorClock = resetSectorClock;
                UpdateActiveSectors();
                
                if (resetSectorClock)
                    ResetCurrentSectorClock();
            }

            // Uses game time and ticks at most once per frame, so the real interval can exceed
            // damageTickInterval.
            if (Time.time - _lastDamageTickedTime > damageTickInterval)
            {
                _lastDamageTickedTime = Time.time;
                for (int i = 0; i < sectors.Length; i++)
                    sectors[i].DamageTanks(damageTickAmount);
            }
        }
        
        /// <summary>
        /// Full state for joining peers. The field order must match DeserializeNetworkState.
        /// </summary>
        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(deactivated);
            RedzoneState.SerializeRedzoneState(writer, _currentState);
            RedzoneState.SerializeRedzoneState(writer, _previousState);
            writer.Write((byte)_targetSectorCount);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            bool deactivated = reader.ReadBool();
            _currentState = RedzoneState.DeserializeRedzoneState(reader);
            _previousState = RedzoneState.DeserializeRedzoneState(reader);
            _targetSectorCount = reader.ReadByte();
            
            // A deactivated redzone is handled by disabling the whole object; otherwise sectors
            // are rebuilt from the received state.
            if (deactivated)
                gameObject.SetActive(false);
            else
                UpdateActiveSectors();
        }

        /// <summary>
        /// Sets each sector of the current center's play area by its rank i: below the target it is
        /// Open, at or past sectorCount it is Closed, and in between it is Closing. Sectors outside
        /// this play area keep their current state. For example, a target of 30 and a sectorCount
        /// of 33 give ranks 0-29 Open, 30-32 Closing and 33 onward Closed.
        /// </summary>
        private void UpdateActiveSectors()
        {
            ControlPointRedzoneSector currentControlPointSector = controlPointSectors[_currentState.centerIndex];
            ControlPointRedzoneSector previousControlPointSector = _previousState.centerIndex >= 0
                                                                       ? controlPointSectors[_previousState.centerIndex]
                                                                       : null;

            _availableSpawnPoints.Clear();

            for (int i = 0; i < currentControlPointSector.playAreaSectorIndices.Length; i++)
            {
                RedzoneSector sector = sectors[currentControlPointSector.playAreaSectorIndices[i]];

                if (i < _targetSectorCount)
                {
                    for (int j = 0; j < sector.spawnPoints.Length; j++)
                        _availableSpawnPoints.Add(sector.spawnPoints[j]);
                    
                    sector.SetState(RedzoneSectorState.Open);
                }
                else if (i >= _currentState.sectorCount)
                {
                    sector.SetState(RedzoneSectorState.Closed);
                }
                else
                {
                    // After a center change, a sector in the closing band that lay outside the old
                    // play area, or at or past the old sectorCount, was already Closed, so it
                    // stays Closed.
                    if (previousControlPointSector != null)
                    {
                        if (!previousControlPointSector.playAreaSectorOrders.TryGetValue(
                                currentControlPointSector.playAreaSectorIndices[i], out byte order) ||
                            order >= _previousState.sectorCount)
                        {
                            sector.SetState(RedzoneSectorState.Closed);
                            continue;
                        }
                    }
                    
                    sector.SetState(RedzoneSectorState.Closing);
                }
            }

            onSpawnPointsChanged?.Invoke();
        }

        /// <summary>
        /// Zeroes the clock. If a sector is still left to close, it starts the countdown flash on
        /// the outermost counted sector (rank sectorCount - 1), which is the next one to close.
        /// </summary>
        private void ResetCurrentSectorClock()
        {
            _currentSectorClock = 0f;

            if (_currentState.sectorCount <= _targetSectorCount)
                return;

            ControlPointRedzoneSector currentControlPointSector = controlPointSectors[_currentState.centerIndex];
            sectors[currentControlPointSector.playAreaSectorIndices[_currentState.sectorCount - 1]].SetCountdownTime(sectorCloseTime);
        }

        /// <summary>
        /// Walks the center's ordered control point list and skips points outside its play area.
        /// Entries are added in list order, stopping at the first one ranked at or past the target
        /// once minConnectedControlPoints are held. For example, with a target of 20 and a minimum
        /// of 3, points ranked 4, 25, 30 and 40 give {4, 25, 30}.
        /// </summary>
        private void PopulateControlPoints()
        {
            _availableControlPoints.Clear();
            ControlPointRedzoneSector controlPointSector = controlPointSectors[_currentState.centerIndex];
            
            for (int i = 0; i < controlPointSector.orderedControlPointSectors.Length; i++)
            {
                if (controlPointSector.playAreaSectorOrders.TryGetValue(controlPointSector.orderedControlPointSectors[i].index, out byte order))
                {
                    if (order >= _targetSectorCount && _availableControlPoints.Count >= minConnectedControlPoints)
                        break;
                    
                    _availableControlPoints.Add(controlPointSector.orderedControlPointSectors[i].controlPoint);
                }
            }
        }

        /// <summary>
        /// The result is the larger of two values: the open count for the live player count, and
        /// min(previous target, open count for playerCount + reductionBuffer). So the target only
        /// shrinks once even the buffered count asks for fewer sectors. For example, with 100
        /// sectors and a previous target of 55, fractions of 0.52 now and 0.61 buffered give
        /// max(52, min(55, 61)) = 55. On the first call the previous target is 0, so only the live
        /// count applies.
        /// </summary>
        private int GetTargetSectorCount()
        {
            ControlPointRedzoneSector controlPointSector = controlPointSectors[_currentState.centerIndex];
            int sectorCount = Mathf.Min(_targetSectorCount, Mathf.RoundToInt(mapPercentageRange.Lerp(Mathf.InverseLerp(minPlayers, maxPlayers, TankPlayer.playerCount + reductionBuffer)) * controlPointSector.playAreaSectorIndices.Length));
            int targetSectorCount = Mathf.Max(Mathf.RoundToInt(mapPercentageRange.Lerp(Mathf.InverseLerp(minPlayers, maxPlayers, TankPlayer.playerCount)) * controlPointSector.playAreaSectorIndices.Length), sectorCount);
            
            // Every other active control point inside this play area stays open: the target
            // reaches at least that point's rank + 1, capped at the play-area size.
            for (int i = 0; i < controlPointSectors.Length; i++)
            {
                if (controlPointSectors[i] != controlPointSector && controlPointSectors[i].controlPoint.active &&
                    controlPointSector.playAreaSectorOrders.TryGetValue(controlPointSectors[i].index, out byte order))
                    targetSectorCount = Mathf.Max(Mathf.Min(order + 1, controlPointSector.playAreaSectorIndices.Length), targetSectorCount);
            }

            return targetSectorCount;
        }

        /// <summary>
        /// Drops only trailing sectors that are already Closed, so no countdown is spent on them.
        /// It reads states from before the next UpdateActiveSectors and stops at the target or at
        /// the first sector that isn't Closed.
        /// </summary>
        private void SkipInactiveSectors()
        {
            ControlPointRedzoneSector controlPointSector = controlPointSectors[_currentState.centerIndex];
            
            while (_currentState.sectorCount > _targetSectorCount)
            {
                byte sectorIndex = controlPointSector.playAreaSectorIndices[_currentState.sectorCount - 1];

                if (sectors[sectorIndex].state != RedzoneSectorState.Closed)
                    break;

                _currentState.sectorCount--;
            }
        }

        /// <summary>
        /// Same center switch as in Update, but applied and sent at once with a clock reset. It is
        /// subscribed only on the server or host.
        /// </summary>
        private void OnControlPointCaptured()
        {
            if (deactivated)
                return;
            
            if (!controlPointSectors[_currentState.centerIndex].controlPoint.active && _availableControlPoints.Count > 0)
            {
                ControlPointRedzoneSector controlPointSector = null;
                
                for (int i = 0; i < controlPointSectors.Length; i++)
                {
                    if (controlPointSectors[i].controlPoint.active)
                    {
                        controlPointSector = controlPointSectors[i];
                        break;
                    }
                }
                    
                if (controlPointSector != null)
                {
                    _previousState = _currentState;
                    _currentState = new RedzoneState(controlPointSector.index, controlPointSector.playAreaSectorIndices.Length);
                    _targetSectorCount = GetTargetSectorCount();
                    SkipInactiveSectors();
                    PopulateControlPoints();
                    
                    UpdateState updateStateMessage = _updateStateMessageHandler.QueueMessage();
                    updateStateMessage.currentState = _currentState;
                    updateStateMessage.previousState = _previousState;
                    updateStateMessage.targetCount = (byte)_targetSectorCount;
                    updateStateMessage.resetSectorClock = true;
                    UpdateActiveSectors();
                    
                    ResetCurrentSectorClock();
                }
            }
        }
        
        /// <summary>
        /// Client side: applies the server's state and repeats its clock reset, which restarts the
        /// countdown flash locally.
        /// </summary>
        private void OnUpdateStateMessageReceived(UpdateState message, float timeSinceMessageReceived)
        {
            _currentState = message.currentState;
            _previousState = message.previousState;
            _targetSectorCount = message.targetCount;
            UpdateActiveSectors();
                    
            if (message.resetSectorClock)
                ResetCurrentSectorClock();
        }

        /// <summary>
        /// Refreshes each sector's local-player flag and picks the containing sector with the
        /// lowest rank in the current play area. byte.MaxValue is the starting value, so a sector
        /// ranked 255 is never picked. Sectors outside the play area are ignored.
        /// </summary>
        private void UpdateLocalPlayerTargetSector()
        {
            localPlayerSector = null;
            ControlPointRedzoneSector controlPointSector = controlPointSectors[_currentState.centerIndex];
            
            if (controlPointSector == null)
                return;
            
            byte targetOrder = byte.MaxValue;

            for (int i = 0; i < sectors.Length; i++)
            {
                sectors[i].RefreshContainsLocalPlayer();
                
                if (sectors[i].containsLocalPlayer &&
                    controlPointSector.playAreaSectorOrders.TryGetValue(sectors[i].index, out byte order) &&
                    order < targetOrder)
                {
                    localPlayerSector = sectors[i];
                    targetOrder = order;
                }
            }
        }

        /// <summary>
        /// Outlines mapArea in the editor.
        /// </summary>
        protected void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(mapArea.center, mapArea.size);
        }

        /// <summary>
        /// Server-to-client state change, sent reliable and sequenced so that changes arrive in
        /// order.
        /// </summary>
        [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
        private class UpdateState : NetworkWorldIdMessage<UpdateState>
        {
            public RedzoneState currentState;
            public RedzoneState previousState;
            public byte targetCount;
            public bool resetSectorClock;

            /// <summary>
            /// The field order here must match ReadData.
            /// </summary>
            protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
            {
                RedzoneState.SerializeRedzoneState(writer, currentState);
                RedzoneState.SerializeRedzoneState(writer, previousState);
                writer.Write(targetCount);
                writer.Write(resetSectorClock);
            }

            protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
            {
                currentState = RedzoneState.DeserializeRedzoneState(reader);
                previousState = RedzoneState.DeserializeRedzoneState(reader);
                targetCount = reader.ReadByte();
                resetSectorClock = reader.ReadBool();
            }

            /// <summary>
            /// Zero delay, so clients apply the change as soon as it arrives.
            /// </summary>
            protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
            {
                return 0f;
            }
        }
        
        /// <summary>
        /// Center index and counted sector count. Equality and hashing use both fields.
        /// </summary>
        private struct RedzoneState
        {
            public static bool operator ==(RedzoneState state0, RedzoneState state1)
            {
                return state0.centerIndex == state1.centerIndex && state0.sectorCount == state1.sectorCount;
            }

            public static bool operator !=(RedzoneState state0, RedzoneState state1)
            {
                return !(state0 == state1);
            }

            public static void SerializeRedzoneState(BitWriter writer, RedzoneState state)
            {
                WriteIntValue(writer, state.centerIndex);
                WriteIntValue(writer, state.sectorCount);
            }

            public static RedzoneState DeserializeRedzoneState(BitReader reader)
            {
                // C# evaluates arguments left to right, so centerIndex is read before sectorCount,
                // matching the write order.
                return new RedzoneState(ReadIntValue(reader), ReadIntValue(reader));
            }

            /// <summary>
            /// Each int is sent as one byte holding value + 1, with 0 for any negative. So -1
            /// round-trips, and only -1 through 254 fit. For example, a centerIndex of 5 is sent as
            /// 6.
            /// </summary>
            private static void WriteIntValue(BitWriter writer, int value)
            {
                if (value < 0)
                {
                    writer.Write((byte)0);
                    return;
                }
                
                writer.Write((byte)(value + 1));
            }

            private static int ReadIntValue(BitReader reader)
            {
                return reader.ReadByte() - 1;
            }

            public int centerIndex;
            public int sectorCount;

            public RedzoneState(int centerIndex, int sectorCount)
            {
                this.centerIndex = centerIndex;
                this.sectorCount = sectorCount;
            }

            /// <summary>
            /// Equal states always produce equal hashes, which is what hashed collections require.
            /// </summary>
            public override int GetHashCode()
            {
                return centerIndex | sectorCount;
            }

            public override bool Equals(object obj)
            {
                return (RedzoneState)obj == this;
            }
        }
    }
}
