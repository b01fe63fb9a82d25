/*
 * A base class for networked items spawned by tanks. It stores the spawn parameters, forwards
 * lifecycle events to registered node listeners, and serializes its state in a compact bit form.
 * Listeners must be registered before OnAdd, because RegisterEventListener raises the time,
 * hold-time and shot limits that OnAdd turns into bit widths. Serialize and deserialize both
 * branch on those limits and on UseZPosition and UseRotation, so both ends must agree on them for
 * the fields to line up. OnDeactivate returns the per-shot values and scale to their defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;

namespace Game
{
    public abstract class TankSpawnedItem<T, U> : TankSpawnedItem where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        /// <summary>
        /// Times are quantized at 30 steps per second, so a 2-second limit gives a range of 60
        /// steps for GetBitsForValue.
        /// </summary>
        protected const int timeStepsPerSecond = 30;
        protected const int holdTimeStepsPerSecond = 30;
        protected const int zPositionBits = 8;
        protected const int rotationBits = 9;
        protected const int initialVelocityRotationBits = 9;
        protected const int initialVelocityMagnitudeBits = 7;
        protected const float initialVelocityMaxMagnitude = 10f;
        /// <summary>
        /// z is written signed within plus or minus this bound, using zPositionBits.
        /// </summary>
        protected const float zPositionMaxMagnitude = 10f;

        public TankPlayer.TankPlayerReference player { get; protected set; }
        public float holdTime { get; protected set; }
        public int shotNumber { get; protected set; }
        public float damageMultiplier { get; protected set; }
        public int additionalDamage { get; protected set; }
        public bool predictDamage { get; protected set; }
        public float time { get; protected set; }
        /// <summary>
        /// This is the local up axis, which SetInitialValues points along the spawn direction.
        /// </summary>
        public Vector2 direction { get { return transform.up; } }

        protected Vector3 _defaultScale;
        protected List<U> _tankSpawnedItemEventListeners;
        protected int _timeBits;
        protected int _holdTimeBits;
        protected int _shotNumberBits;

        /// <summary>
        /// -1 means no listener has asked for the value. Any positive limit from a listener turns
        /// on writing it.
        /// </summary>
        protected float _maxTime = -1f;
        protected float _maxHoldTime = -1f;
        protected int _maxShotNumber = -1;

        protected bool _shouldWriteTime { get { return _maxTime > 0f; } }
        protected bool _shouldWriteHoldTime { get { return _maxHoldTime > 0f; } }
        protected bool _shouldWriteShotNumber { get { return _maxShotNumber > 0; } }

        protected override void Awake()
        {
            base.Awake();

            _defaultScale = transform.localScale;
            _tankSpawnedItemEventListeners = new List<U>(10);
        }

        public override void OnAdd()
        {
            base.OnAdd();

            // A width is computed only for a positive limit. Otherwise the width stays 0 by
            // default and the matching field is never written or read.
            if (_maxTime > 0f)
                _timeBits = BitUtilities.GetBitsForValue(Mathf.RoundToInt(_maxTime * timeStepsPerSecond));

            if (_maxHoldTime > 0f)
                _holdTimeBits = BitUtilities.GetBitsForValue(Mathf.RoundToInt(_maxHoldTime * holdTimeStepsPerSecond));

            if (_maxShotNumber > 0)
                _shotNumberBits = BitUtilities.GetBitsForValue(_maxShotNumber);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            for (int i = 0; i < _tankSpawnedItemEventListeners.Count; ++i)
                _tankSpawnedItemEventListeners[i].OnActivate();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            for (int i = 0; i < _tankSpawnedItemEventListeners.Count; ++i)
                _tankSpawnedItemEventListeners[i].OnDeactivate();

            // These values are cleared so that a later SetInitialValues or deserialize starts from
            // defaults.
            holdTime = 0f;
            shotNumber = 0;
            time = 0f;
            transform.localScale = _defaultScale;
        }

        public override void SetInitialValues(TankPlayer.TankPlayerReference player, Vector2 direction, Vector2 initialVelocity, float holdTime, int shotNumber, float time, float damageMultiplier, int additionalDamage)
        {
            this.player = player;
            this.holdTime = holdTime;
            this.shotNumber = shotNumber;
            this.damageMultiplier = damageMultiplier;
            this.additionalDamage = additionalDamage;

            // LookRotation with forward fixed on z and up set to direction turns transform.up
            // toward direction in the XY plane.
            if (UseRotation())
                transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
            else
                transform.rotation = Quaternion.identity;

            // Unless the subclass uses z, position is flattened onto the z = 0 plane.
            if (UseZPosition() == false)
                transform.position = new Vector3(transform.position.x, transform.position.y, 0f);

            gameObject.SetActive(true);
        }

        public virtual void RegisterEventListener(U listener)
        {
            _tankSpawnedItemEventListeners.Add(listener);

            // Limits only grow. Listeners reporting maxTime values of 1.5 and 3 leave 3.
            _maxTime = Mathf.Max(listener.maxTime, _maxTime);
            _maxHoldTime = Mathf.Max(listener.maxHoldTime, _maxHoldTime);
            _maxShotNumber = Mathf.Max(listener.maxShots, _maxShotNumber);
        }

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            // At time 0 only the flag is sent, and the reader then sets time to 0 without reading
            // a time field.
            bool isCreateTime = Mathf.Approximately(time, 0f);

            TankPlayer.SerializeTankPlayerReference(writer, player);
            writer.Write(isCreateTime);

            if (!isCreateTime && _shouldWriteTime)
                writer.Write(time, _maxTime, _timeBits, false);

            if (_shouldWriteHoldTime)
                writer.Write(holdTime, _maxHoldTime, _holdTimeBits, false);

            if (_shouldWriteShotNumber)
                writer.Write(shotNumber, _shotNumberBits, false);

            // The field order must match DeserializeNetworkState exactly: player, create flag,
            // time, hold time, shot number, position, z, then rotation.
            WritePosition(writer, connection, transform.position);

            if (UseZPosition())
                writer.Write(transform.position.z, zPositionMaxMagnitude, zPositionBits, true);

            if (UseRotation())
                writer.WriteRotation(transform.eulerAngles.z, rotationBits, false);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            player = TankPlayer.DeserializeTankPlayerReference(reader);

            bool isCreateTime = reader.ReadBool();

            if (!isCreateTime)
            {
                if (_shouldWriteTime)
                    time = reader.ReadFloat(_maxTime, _timeBits, false);
                else
                    time = 0f;
            }
            else
                time = 0f;

            if (_shouldWriteHoldTime)
                holdTime = reader.ReadFloat(_maxHoldTime, _holdTimeBits, false);

            if (_shouldWriteShotNumber)
                shotNumber = reader.ReadInt(_shotNumberBits, false);

            var position = ReadPosition(reader);
            float z;

            if (UseZPosition())
                z = reader.ReadFloat(zPositionMaxMagnitude, zPositionBits, true);
            else
                z = 0f;

            transform.position = new Vector3(position.x, position.y, z);

            if (UseRotation())
                transform.eulerAngles = new Vector3(0f, 0f, reader.ReadRotation(rotationBits, false));
            else
                transform.rotation = Quaternion.identity;

            // Damage modifiers are not sent over the network, so deserialized copies always use a
            // multiplier of 1 and a bonus of 0.
            damageMultiplier = 1f;
            additionalDamage = 0;
        }

        public override float GetMaximumHoldTime()
        {
            // This scans every node component on the object on each call, not only registered
            // listeners, and returns 0 if there are none.
            TankSpawnedItemNode[] nodes = GetComponents<TankSpawnedItemNode>();
            float holdTime = 0f;

            for (int i = 0; i < nodes.Length; ++i)
                holdTime = Mathf.Max(nodes[i].maxHoldTime, holdTime);

            return holdTime;
        }

        protected void Destroy()
        {
            // Only the authority or the owner goes further; any other copy returns without
            // notifying listeners.
            if (localAuthority == false && localOwner == false)
                return;

            // Listeners receive OnDestroyed before the object is destroyed or deactivated.
            SendDestroyedMessages();

            // The authority destroys the object through the server. An owner without authority
            // only deactivates its local copy.
            if (localAuthority)
                NetworkWorldDynamicMonoBehaviour.DestroyNetworkObjectServer(this);
            else
                gameObject.SetActive(false);
        }

        protected void SendCreatedMessages()
        {
            for (int i = 0; i < _tankSpawnedItemEventListeners.Count; ++i)
            {
                // Each listener opts in per message type, so only those that return true for
                // OnCreated are called.
                if (_tankSpawnedItemEventListeners[i].ReceivesMessageType(TankSpawnedItemEventListenerType.OnCreated))
                    _tankSpawnedItemEventListeners[i].OnCreated();
            }
        }

        protected void SendDestroyedMessages()
        {
            for (int i = 0; i < _tankSpawnedItemEventListeners.Count; ++i)
            {
                if (_tankSpawnedItemEventListeners[i].ReceivesMessageType(TankSpawnedItemEventListenerType.OnDestroyed))
                    _tankSpawnedItemEventListeners[i].OnDestroyed();
            }
        }

        protected abstract bool UseRotation();
        protected abstract bool UseZPosition();
    }

    /// <summary>
    /// Carries only the validation data of a spawned object, written and read by the matching
    /// serialize helpers.
    /// </summary>
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class SpawnNetworkObjectNodeSpawnedItemMessage : NetworkWorldIdMessage<SpawnNetworkObjectNodeSpawnedItemMessage>
    {
        public NetworkWorldDynamicMonoBehaviourValidationData validationData;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            NetworkWorldDynamicMonoBehaviourValidationData.SerializeNetworkWorldDynamicObjectValidationData(writer, validationData);
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            validationData = NetworkWorldDynamicMonoBehaviourValidationData.DeserializeNetworkWorldDynamicObjectValidationData(reader);
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            return -1f;
        }
    }
}
