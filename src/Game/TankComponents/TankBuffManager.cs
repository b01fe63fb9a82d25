/*
 * Tracks the buffs active on one tank, keeps the tank's stats in step with them, and mirrors them
 * across the network. On the instance with local authority, AddBuff places a buff in a pending
 * queue and sends an add message. Update moves due buffs into the active list, schedules expired
 * ones for removal, and removes buffs whose removal time has passed. Every add and removal takes
 * effect buffDelay seconds after the request. Remote instances replay the messages with a matching
 * delay, so both sides change at about the same moment. Each change rebuilds stats from the tank's
 * defaults by applying the active buffs in their order.
 */
using UnityEngine;
using System.Collections.Generic;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    public class TankBuffManager
    {
        /// <summary>
        /// Network ids are written in 6 bits, so there are 1 &lt;&lt; 6 = 64 ids. The same number
        /// caps the active list and the pending queue.
        /// </summary>
        public const int buffNetworkIdBits = 6;
        public const int maxActiveBuffs = 1 << buffNetworkIdBits;
        /// <summary>
        /// Seconds between a request and its effect on the authority. Messages carry no timestamp,
        /// so remote instances subtract the measured message delay from this value to land near the
        /// same time.
        /// </summary>
        public const float buffDelay = 0.15f;
        
        /// <summary>
        /// Tells remote instances about a new buff or a refreshed one. Only the network id and the
        /// buff reference are sent.
        /// </summary>
        [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
        private class AddBuffMessage : NetworkWorldIdMessage<AddBuffMessage>
        {
            public ActiveTankBuff buff;

            protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
            {
                writer.Write(buff.networkId, buffNetworkIdBits);
                TankBuff.WriteTankBuffReference(writer, buff.buff);
            }

            protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
            {
                // Casting the struct to the private interface boxes a copy. The setters write into
                // that box, and the cast back unboxes the filled-in value.
                IActiveTankBuff readBuff = default(ActiveTankBuff);
                readBuff.networkId = reader.ReadInt(buffNetworkIdBits);
                readBuff.buff = TankBuff.ReadTankBuffReference(reader);
                // With a message delay of 0.05, addTime is now + 0.10, about buffDelay after the
                // sender queued it. localId is -1 because local ids are only used on the
                // authority.
                readBuff.addTime = Time.time + (buffDelay - messageDelay);
                readBuff.localId = -1;
                buff = (ActiveTankBuff)readBuff;
            }

            protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
            {
                // The handler holds the message until addTime.
                return buff.addTime - Time.time;
            }
        }

        [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
        private class RemoveBuffMessage : NetworkWorldIdMessage<RemoveBuffMessage>
        {
            public int buffNetworkId;

            protected float _playbackDelay;
            
            protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
            {
                writer.Write(buffNetworkId, buffNetworkIdBits);
            }

            protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
            {
                buffNetworkId = reader.ReadInt(buffNetworkIdBits);
                // Same timing rule as AddBuffMessage: play back buffDelay after sending, minus the
                // delay already spent in transit.
                _playbackDelay = buffDelay - messageDelay;
            }

            protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
            {
                return _playbackDelay;
            }
        }
        
        /// <summary>
        /// A value type. Its public properties are read-only, and only this class can write fields,
        /// through the private interface. Every copy is separate, so a changed copy must be stored
        /// back into its list, queue or dictionary.
        /// </summary>
        public struct ActiveTankBuff : IActiveTankBuff
        {
            private TankBuff _buff;
            private float _addTime;
            private float _activateTime;
            private int _localId;
            private int _networkId;
            private Effect _effect;
            
            public TankBuff buff { get { return _buff; } }
            public float addTime { get { return _addTime; } }
            public float activateTime { get { return _activateTime; } }
            public int localId { get { return _localId; } }
            public int networkId { get { return _networkId; } }
            public Effect effect { get { return _effect; } }

            TankBuff IActiveTankBuff.buff
            {
                get => _buff;
                set => _buff = value;
            }

            float IActiveTankBuff.addTime
            {
                get => _addTime;
                set => _addTime = value;
            }

            float IActiveTankBuff.activateTime
            {
                get => _activateTime;
                set => _activateTime = value;
            }

            int IActiveTankBuff.localId
            {
                get => _localId;
                set => _localId = value;
            }

            int IActiveTankBuff.networkId
            {
                get => _networkId;
                set => _networkId = value;
            }

            Effect IActiveTankBuff.effect
            {
                get => _effect;
                set => _effect = value;
            }

            /// <summary>
            /// Carries the spawned effect over when an entry is replaced, so a refresh keeps the
            /// existing effect object instead of creating a new one.
            /// </summary>
            public void CopyBuffEffect(ActiveTankBuff buff)
            {
                _effect = buff._effect;
            }
        }
        private interface IActiveTankBuff
        {
            TankBuff buff { get; set; }
            float addTime { get; set; }
            float activateTime { get; set; }
            int localId { get; set; }
            int networkId { get; set; }
            Effect effect { get; set; }
        }
        
        protected Tank _tank;
        /// <summary>
        /// Buffs this tank rejects; AddBuff returns a default value for them.
        /// </summary>
        protected HashSet<TankBuff> _ignoredBuffs;
        
        /// <summary>
        /// Active buffs, sorted by buff.order through AddBuffToList. RefreshStats applies them in
        /// this order.
        /// </summary>
        protected FiniteList<ActiveTankBuff> _buffs;
        /// <summary>
        /// Buffs waiting to activate. Each gets activateTime = Time.time + buffDelay when added,
        /// and a refresh keeps activateTime, so the queue stays ordered by activation time.
        /// </summary>
        private Queue<ActiveTankBuff> _pendingBuffs;
        /// <summary>
        /// Scheduled removal time for each buff, keyed by local id. Buffs listed here are left out
        /// of serialized state.
        /// </summary>
        private Dictionary<int, float> _buffRemovalTimes;
        /// <summary>
        /// For each non-stacking buff, the active entry that a repeat AddBuff refreshes instead of
        /// duplicating.
        /// </summary>
        private Dictionary<TankBuff, ActiveTankBuff> _unstackableBuffs;
        /// <summary>
        /// Local ids that were added and not yet scheduled for removal. This makes repeat
        /// RemoveBuff calls for the same buff no-ops.
        /// </summary>
        private HashSet<int> _addedBuffIds;

        private UniqueIndexProvider _buffNetworkIdProvider;
        
        /// <summary>
        /// Incremented before use, so the first local id is 1.
        /// </summary>
        private int _currentLocalId;
        
        private NetworkWorldIdMessageHandlerDelayed<AddBuffMessage> _addBuffMessageHandler;
        private NetworkWorldIdMessageHandlerDelayed<RemoveBuffMessage> _removeBuffMessageHandler;
        
        public int activeBuffs { get { return _buffs.Count; } }
        
        public TankBuffManager(Tank tank)
        {
            _tank = tank;
            
            _ignoredBuffs = new HashSet<TankBuff>();
            
            _buffs = new FiniteList<ActiveTankBuff>(maxActiveBuffs);
            _pendingBuffs = new Queue<ActiveTankBuff>(maxActiveBuffs);
            _buffRemovalTimes = new Dictionary<int, float>(maxActiveBuffs);
            _addedBuffIds = new HashSet<int>();
            
            _buffNetworkIdProvider = new UniqueIndexProvider(maxActiveBuffs);
            _unstackableBuffs = new Dictionary<TankBuff, ActiveTankBuff>();
            
            // Both handlers are keyed to this tank's network id, so messages reach the manager of
            // the same tank on every instance.
            _addBuffMessageHandler = new NetworkWorldIdMessageHandlerDelayed<AddBuffMessage>(_tank.id, OnAddBuffMessageReceived);
            _removeBuffMessageHandler = new NetworkWorldIdMessageHandlerDelayed<RemoveBuffMessage>(_tank.id, OnRemoveBuffMessageReceived);
        }
        
        public void UpdateIgnoredBuffs(Settings.Tank tankSettings, int upgradeLevel)
        {
            _ignoredBuffs.Clear();
            tankSettings.AddIgnoredBuffs(_ignoredBuffs, upgradeLevel);
        }
        
        /// <summary>
        /// Runs only with local authority. Order per frame: activate due pending buffs, reset
        /// effect rotations, schedule expired buffs, then apply removals that are due.
        /// </summary>
        public void Update()
        {
            if (!_tank.id.localAuthority)
                return;
            
            UpdatePendingBuffs();
            
            for (int i = 0; i < _buffs.Count; ++i)
            {
                if (_buffs[i].effect != null)
                {
                    // Effects are parented to the tank. Resetting their rotation every frame keeps
                    // them unrotated in world space as the tank turns.
                    _buffs[i].effect.transform.rotation = Quaternion.identity;
                }
 
                if (_buffs[i].buff.duration > 0f)
                {
                    // With duration 5, a buff added at t0 has addTime t0+0.15. It is scheduled at
                    // t0+5 and removed at t0+5.15, so it is active for 5 seconds. This is checked
                    // every frame until removal, and later calls do nothing because of
                    // _addedBuffIds.
                    if (Time.time - _buffs[i].addTime >= _buffs[i].buff.duration - buffDelay)
                    {
                        RemoveBuff(_buffs[i]);
                    }
                }
            }
            
            UpdateRemovedBuffs();
        }
        
        public ActiveTankBuff AddBuff(TankBuff buff)
        {
            if (!_tank.id.localAuthority)
                return default(ActiveTankBuff);
            
            if (_ignoredBuffs.Contains(buff))
                return default(ActiveTankBuff);
            
            ActiveTankBuff tankBuff;
            // Stacking buffs always get a new entry. A non-stacking buff gets one only when it has
            // no live entry yet; otherwise the existing entry is refreshed.
            if (buff.stack || !_unstackableBuffs.TryGetValue(buff, out tankBuff))
            {
                ++_currentLocalId;
                IActiveTankBuff newBuff = default(ActiveTankBuff);
                newBuff.buff = buff;
                newBuff.addTime = Time.time + buffDelay;
                newBuff.activateTime = Time.time + buffDelay;
                newBuff.localId = _currentLocalId;
                // Takes an id from the pool of 64; it is released when the buff is removed or
                // cleared.
                newBuff.networkId = _buffNetworkIdProvider.GetNextIndex();
                tankBuff = (ActiveTankBuff)newBuff;
                
                _pendingBuffs.Enqueue(tankBuff);
                _addedBuffIds.Add(tankBuff.localId);
                
                if (!buff.stack)
                    _unstackableBuffs.Add(buff, tankBuff);
            }
            else
            {
                // A refresh moves only addTime, which restarts the duration countdown. Ids and
                // activateTime are kept.
                IActiveTankBuff iTankBuff = (IActiveTankBuff)tankBuff;
                iTankBuff.addTime = Time.time + buffDelay;

                tankBuff = (ActiveTankBuff)iTankBuff;
                
                bool isBuffActive = false;
                for (int i = 0; i < _buffs.Count; ++i)
                {
                    if (_buffs[i].networkId == tankBuff.networkId)
                    {
                        tankBuff.CopyBuffEffect(_buffs[i]);
                        _buffs[i] = tankBuff;
                        isBuffActive = true;
                        break;
                    }
                }
                
                // The refreshed buff is still pending. The loop rotates the whole queue once and
                // swaps in the refreshed copy where the id matches, so queue order is unchanged.
                if (!isBuffActive)
                {
                    int pendingBuffCount = _pendingBuffs.Count;
                    for (int i = 0; i < pendingBuffCount; ++i)
                    {
                        ActiveTankBuff pendingBuff = _pendingBuffs.Dequeue();
                        if (pendingBuff.networkId == tankBuff.networkId)
                        {
                            tankBuff.CopyBuffEffect(pendingBuff);
                            pendingBuff = tankBuff;
                        }
                        
                        _pendingBuffs.Enqueue(pendingBuff);
                    }
                }
            }
            
            // Sent for both new buffs and refreshes. The receiver tells them apart by matching the
            // network id of non-stacking buffs.
            _addBuffMessageHandler.QueueMessage().buff = tankBuff;
            
            return tankBuff;
        }
        
        /// <summary>
        /// Schedules removal buffDelay seconds ahead instead of removing now. The buff stays in
        /// _buffs, still affecting stats, until UpdateRemovedBuffs runs after that time.
        /// </summary>
        public void RemoveBuff(ActiveTankBuff buff)
        {
            if (!_tank.id.localAuthority)
                return;
            
            if (!_addedBuffIds.Contains(buff.localId))
                return;
            
            _buffRemovalTimes.Add(buff.localId, Time.time + buffDelay);
            _addedBuffIds.Remove(buff.localId);
            
            // Freed immediately, so an AddBuff for the same non-stacking buff during the delay
            // creates a fresh entry.
            if (!buff.buff.stack)
                _unstackableBuffs.Remove(buff.buff);

            _removeBuffMessageHandler.QueueMessage().buffNetworkId = buff.networkId;
        }
        
        /// <summary>
        /// Drops pending and active buffs at once, returning their network ids and recycling
        /// effects. It sends no messages and leaves stats as they are.
        /// </summary>
        public void ClearBuffs()
        {
            while (_pendingBuffs.Count > 0)
            {
                _buffNetworkIdProvider.ReleaseIndex(_pendingBuffs.Dequeue().networkId);
            }
            
            for (int i = 0; i < _buffs.Count; ++i)
            {
                RemoveEffectForBuff(_buffs[i]);
                _buffNetworkIdProvider.ReleaseIndex(_buffs[i].networkId);
            }
            
            _buffs.Clear();
            _buffRemovalTimes.Clear();
            _addedBuffIds.Clear();
            
            _unstackableBuffs.Clear();
        }

        /// <summary>
        /// Starts from defaultStats each time, so removing a buff needs no undo step. Buffs apply
        /// in list order, which lets later-ordered buffs act on earlier results.
        /// </summary>
        public void RefreshStats()
        {
            _tank.stats.CopyFrom(_tank.defaultStats);

            for (int i = 0; i < _buffs.Count; ++i)
            {
                _buffs[i].buff.ApplyBuff(_tank.stats);
            }
            
            _tank.OnStatsRefreshed();
        }

        public void SerializeNetworkState(BitWriter writer)
        {
            // Counts only buffs not scheduled for removal, so the count written matches the
            // entries written after it. Pending buffs are not included.
            int mostBuffs = 0;
            for (int i = 0; i < _buffs.Count; ++i)
            {
                if (!_buffRemovalTimes.ContainsKey(_buffs[i].localId))
                    ++mostBuffs;
            }
            
            writer.Write(mostBuffs, buffNetworkIdBits);

            for (int i = 0; i < _buffs.Count; ++i)
            {
                if (!_buffRemovalTimes.ContainsKey(_buffs[i].localId))
                {
                    writer.Write(_buffs[i].networkId, buffNetworkIdBits);
                    TankBuff.WriteTankBuffReference(writer, _buffs[i].buff);
                }
            }
        }

        /// <summary>
        /// Appends the received buffs with their effects in the order sent. Times and local ids are
        /// left at zero, and the list is not cleared first.
        /// </summary>
        public void DeserializeNetworkState(BitReader reader)
        {
            int mostBuffs = reader.ReadInt(buffNetworkIdBits);
            for (int i = 0; i < mostBuffs; ++i)
            {
                IActiveTankBuff tankBuff = default(ActiveTankBuff);
                tankBuff.networkId = reader.ReadInt(buffNetworkIdBits);
                tankBuff.buff = TankBuff.ReadTankBuffReference(reader);
                
                _buffs.Add(CreateEffectForBuff((ActiveTankBuff)tankBuff));
            }
        }
        
        public ActiveTankBuff GetActiveBuff(int index)
        {
            return _buffs[index];
        }

        protected void UpdatePendingBuffs()
        {
            if (_pendingBuffs.Count == 0)
                return;

            ActiveTankBuff buff = _pendingBuffs.Peek();
            // The queue is ordered by activateTime, so the loop stops at the first buff that is
            // not yet due.
            while (Time.time >= buff.activateTime)
            {
                _pendingBuffs.Dequeue();
                AddBuffToList(buff);
                
                if (_pendingBuffs.Count == 0)
                    break;
                
                buff = _pendingBuffs.Peek();
            }
        }
        
        protected void UpdateRemovedBuffs()
        {
            int emptySlots = 0;
            
            for (int i = 0; i < _buffs.Count; ++i)
            {
                float buffRemovalTime;
                // In-place compaction. For [A,B,C] where only B's removal time has passed: A
                // stays, B's effect is recycled and its id released, C moves to index 1, and
                // Truncate(1) leaves [A,C].
                if (!_buffRemovalTimes.TryGetValue(_buffs[i].localId, out buffRemovalTime) || Time.time < buffRemovalTime)
                {
                    _buffs[i - emptySlots] = _buffs[i];
                    continue;
                }

                RemoveEffectForBuff(_buffs[i]);
                _buffRemovalTimes.Remove(_buffs[i].localId);
                _buffNetworkIdProvider.ReleaseIndex(_buffs[i].networkId);
                
                ++emptySlots;
            }
            
            if (emptySlots > 0)
            {
                _buffs.Truncate(emptySlots);
                
                // Stats are rebuilt only when something was actually removed.
                RefreshStats();
            }
        }

        protected void AddBuffToList(ActiveTankBuff buff)
        {
            int addBuffIndex = _buffs.Count;
            // Scans from the end past entries with a higher order. For orders [1,3,3,5] a new
            // order-3 buff goes to index 3, after the existing 3s, so equal orders keep their
            // arrival order.
            while (addBuffIndex > 0 && _buffs[addBuffIndex - 1].buff.order > buff.buff.order)
            {
                --addBuffIndex;
            }

            buff = CreateEffectForBuff(buff);
            if (addBuffIndex < _buffs.Count)
            {
                _buffs.Insert(buff, addBuffIndex);
            }
            else
            {
                _buffs.Add(buff);
            }
            
            RefreshStats();
            
            // Notified after stats are refreshed, so the tank sees the new values.
            _tank.OnBuffAdded(buff.buff);
        }
        
        private void OnAddBuffMessageReceived(AddBuffMessage message, float timeSinceMessageReceived)
        {
            // A non-stacking buff whose network id is already active is a refresh. The entry is
            // replaced, the effect is kept, and stats are not rebuilt.
            if (!message.buff.buff.stack)
            {
                int existingBuffIndex = -1;
                for (int i = 0; i < _buffs.Count; ++i)
                {
                    if (_buffs[i].networkId == message.buff.networkId)
                    {
                        existingBuffIndex = i;
                        break;
                    }
                }
                if (existingBuffIndex >= 0)
                {
                    message.buff.CopyBuffEffect(_buffs[existingBuffIndex]);
                    _buffs[existingBuffIndex] = message.buff;
                    return;
                }
            }
            
            AddBuffToList(message.buff);
        }
        
        private void OnRemoveBuffMessageReceived(RemoveBuffMessage message, float timeSinceMessageReceived)
        {
            int buffIndex = -1;
            for (int i = 0; i < _buffs.Count; ++i)
            {
                if (_buffs[i].networkId == message.buffNetworkId)
                {
                    buffIndex = i;
                    break;
                }
            }

            // Ids that are not active, for example already cleared, are ignored.
            if (buffIndex < 0)
                return;

            RemoveEffectForBuff(_buffs[buffIndex]);
            _buffs.RemoveAt(buffIndex);
            
            RefreshStats();
        }
        
        private ActiveTankBuff CreateEffectForBuff(ActiveTankBuff buff)
        {
            if(buff.buff.effectPrefab != null)
            {
                IActiveTankBuff copiedBuff = (IActiveTankBuff)buff;
                // Spawns the prefab's effect through EffectsManager and attaches it to the tank at
                // local origin. The modified boxed copy is returned, so callers must store the
                // result.
                copiedBuff.effect = EffectsManager.instance.CreateEffect(EffectsManager.instance.GetEffectId(buff.buff.effectPrefab));
                copiedBuff.effect.transform.parent = _tank.transform;
                copiedBuff.effect.transform.localPosition = Vector3.zero;
                return (ActiveTankBuff)copiedBuff;
            }
            return buff;
        }
        private void RemoveEffectForBuff(ActiveTankBuff buff)
        {
            if (buff.effect != null)
            {
                // Returns the effect to its recycler instead of destroying it.
                buff.effect.recycler.DeactivateObject(buff.effect);
            }
        }
    }
}
