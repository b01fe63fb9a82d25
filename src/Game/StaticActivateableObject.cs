/*
 * Counts activations on the authoritative peer through a SwitchHub and switches on or off once the
 * count crosses minimumActivationCount. Any part of switchOnDelay or switchOffDelay beyond
 * minimumActivationDelay is queued as a recycled PendingActivationRequest, handled by a per-frame
 * coroutine. Starting a change queues a network message. After minimumActivationDelay, the change
 * sets active, calls OnActivate or OnDeactivate and plays the matching sounds. Peers receiving the
 * message run the same delayed change, shortened by the message's age. A full state sync writes
 * the pending state and applies it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;
using Utilities.Recycling;
using Utilities.Singletons;

namespace Game
{
	public abstract class StaticActivateableObject : TriggerableStaticObject
	{
		/// <summary>
		/// Every change waits at least this long in DelayedChangeActive. The configured switch
		/// delays are measured including this part.
		/// </summary>
		public const float minimumActivationDelay = 0.3f;

		[Header("Sound Settings")]
		public AudioSource activateAudioSource;
		public AudioSource deactivateAudioSource;
		public AudioSource activeLoop;
		public AudioSource inactiveLoop;

		/// <summary>
		/// minimumActivationCount is how many outstanding activations are needed. With 2, two
		/// activations turn the object on, and falling back to 1 turns it off.
		/// </summary>
		[Header("Activation Settings")]
		public int minimumActivationCount = 1;
		/* The amount of time the must pass before the object can be activated after touching a tank. */
		public float switchOnDelay = minimumActivationDelay;
		/* The amount of time the must pass before the object can be deactivated after not touching a tank. */
		public float switchOffDelay = minimumActivationDelay;

		protected SwitchHub _switchHub = null;

		/// <summary>
		/// A pool of requests waiting for their time. Active entries are walked through
		/// firstActiveNode.
		/// </summary>
		protected ObjectRecycler<PendingActivationRequest> _pendingActivationRequests = null;
		/// <summary>
		/// The latest requested state, which can lead `active` by up to minimumActivationDelay.
		/// This is the value serialized to peers.
		/// </summary>
		protected bool _pendingActive = false;

		/// <summary>
		/// Non-null while the request processor runs, which keeps at most one processor started.
		/// </summary>
		protected Coroutine _processPendingRequestsRoutine = null;

		protected NetworkWorldIdMessageHandlerDelayed<StaticTriggerableVolumeChangeActiveMessage> _changeActiveMessageHandler = null;

		protected abstract void OnActivate(TankPlayer.TankPlayerReference player);

		protected abstract void OnDeactivate(TankPlayer.TankPlayerReference player);

		public bool active { get; protected set; }

		protected override void Awake()
		{
			base.Awake();

			_changeActiveMessageHandler = new NetworkWorldIdMessageHandlerDelayed<StaticTriggerableVolumeChangeActiveMessage>(id, OnChangeActiveMessageReceived);

			_switchHub = new SwitchHub(this);
			_pendingActivationRequests = new ObjectRecycler<PendingActivationRequest>();

			RefreshActiveState();
		}

		[TriggerableStaticObjectMethod("Activate", 0)]
		public float Activate(TankPlayer.TankPlayerReference player)
		{
			_switchHub.Activate(player);
			if (player.localOwner)
			{
				return switchOnDelay;
			}
			else
			{
				return switchOnDelay - SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay;
			}
		}

		[TriggerableStaticObjectMethod("Deactivate", 1)]
		public float Deactivate(TankPlayer.TankPlayerReference player)
		{
			_switchHub.Deactivate(player);
			return 0.0f;
		}

		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(_pendingActive);
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			// Received state overrides any in-flight delayed change. Both fields are set together,
			// with no activation sound.
			StopAllCoroutines();

			_pendingActive = active = reader.ReadBool();
			RefreshActiveState();
		}

		protected virtual void OnSwitchHubActiveChanged(bool active, TankPlayer.TankPlayerReference player)
		{
			float delay;
			if (active)
			{
				delay = switchOnDelay;
			}
			else
			{
				delay = switchOffDelay;
			}

			// DelayedChangeActive adds minimumActivationDelay back later. A switchOnDelay of 0.3
			// therefore changes immediately, while 0.8 queues for 0.5 and then waits 0.3 more.
			delay -= minimumActivationDelay;

			float time = Time.time + delay;

			// Requests scheduled at or after the new time are dropped, so this newer decision
			// supersedes them; earlier ones still fire.
			PurgePendingActivationRequests(time);

			// The Approximately test keeps tiny float leftovers from queueing a request.
			if (delay > 0.0f && !Mathf.Approximately(delay, 0.0f))
			{
				PendingActivationRequest request = _pendingActivationRequests.ActivateObject();
				request.active = active;
				request.time = time;
				request.player = player;

				if (_processPendingRequestsRoutine == null)
					_processPendingRequestsRoutine = StartCoroutine(ProcessPendingActivationRequests());
			}
			else
			{
				BeginChangeActive(active, player);
			}
		}

		protected void BeginChangeActive(bool active, TankPlayer.TankPlayerReference player)
		{
			// A repeat of the pending state sends no message and starts no second change.
			if (_pendingActive == active)
			{
				return;
			}

			_pendingActive = active;

			StaticTriggerableVolumeChangeActiveMessage message = _changeActiveMessageHandler.QueueMessage();
			message.active = active;
			message.player = player;

			StartCoroutine(DelayedChangeActive(active, player));
		}

		protected void PurgePendingActivationRequests(float time)
		{
			LinkedListNode<PendingActivationRequest> node = _pendingActivationRequests.firstActiveNode;
			while (node != null)
			{
				PendingActivationRequest req = node.Value;
				node = node.Next;

				if (req.time < time)
					continue;

				_pendingActivationRequests.DeactivateObject(req);
			}
		}

		protected void OnChangeActiveMessageReceived(StaticTriggerableVolumeChangeActiveMessage message, float timeSinceMessageReceived)
		{
			_pendingActive = message.active;
			// The wait is shortened by the message's age. For example, an age of 0.1 leaves 0.2 of
			// the 0.3 delay.
			StartCoroutine(DelayedChangeActive(_pendingActive, message.player, Time.time - message.changeActiveTime));
		}

		protected virtual void RefreshActiveState()
		{
			AudioSource enabledAudio, disabledAudio;
			if (active)
			{
				enabledAudio = activeLoop;
				disabledAudio = inactiveLoop;
			}
			else
			{
				enabledAudio = inactiveLoop;
				disabledAudio = activeLoop;
			}

			if (enabledAudio != null)
			{
				enabledAudio.Play();
			}

			if (disabledAudio != null)
			{
				disabledAudio.Stop();
			}
		}

		protected IEnumerator DelayedChangeActive(bool active, TankPlayer.TankPlayerReference player, float elapsedTime = 0)
		{
			yield return new WaitForSeconds(minimumActivationDelay - elapsedTime);

			this.active = active;

			AudioSource audio;
			if (active)
			{
				audio = activateAudioSource;
				OnActivate(player);
			}
			else
			{
				audio = deactivateAudioSource;
				OnDeactivate(player);
			}

			if (audio != null)
			{
				audio.Stop();
				audio.Play();
			}

			RefreshActiveState();
		}

		protected IEnumerator ProcessPendingActivationRequests()
		{
			// The loop yields first, so new requests are handled from the next frame on. It runs
			// until the pool is empty, then clears its handle so a later request starts a new
			// processor.
			do
			{
				yield return 0;

				LinkedListNode<PendingActivationRequest> node = _pendingActivationRequests.firstActiveNode;
				while (node != null)
				{
					PendingActivationRequest req = node.Value;
					node = node.Next;

					// Requests not yet due stay queued for a later frame.
					if (req.time > Time.time)
						continue;

					BeginChangeActive(req.active, req.player);
					_pendingActivationRequests.DeactivateObject(req);
				}
			}
			while (_pendingActivationRequests.activeObjects > 0);

			_processPendingRequestsRoutine = null;
		}

		protected class PendingActivationRequest : RecycleableObject<PendingActivationRequest>
		{
			public bool active;
			public float time;
			public TankPlayer.TankPlayerReference player;
		}

		/// <summary>
		/// Keeps a running count of activations minus deactivations and reports only when that
		/// count crosses minimumActivationCount. Player references are listed with duplicates
		/// allowed, and removal takes the first match.
		/// </summary>
		protected class SwitchHub
		{
			protected StaticActivateableObject _activateableObject = null;

			protected int _activationCount = 0;

			public List<TankPlayer.TankPlayerReference> activatedPlayers { get; protected set; }
			public bool activated { get; protected set; }

			public SwitchHub(StaticActivateableObject activateableObject)
			{
				_activateableObject = activateableObject;
				activatedPlayers = new List<TankPlayer.TankPlayerReference>();
				_activationCount = 0;
			}

			public void Activate(TankPlayer.TankPlayerReference player)
			{
				// Only the peer with local authority counts; other peers ignore the call.
				if (!_activateableObject.localAuthority)
					return;

				if (!player.isNullReference)
					activatedPlayers.Add(player);

				_activationCount++;

				// Once on, further activations only raise the count. With a minimum of 2, the
				// first call leaves the count at 1, and the second reaches 2 and turns the object
				// on.
				if (activated)
					return;

				if (_activationCount < _activateableObject.minimumActivationCount)
					return;

				activated = true;
				_activateableObject.OnSwitchHubActiveChanged(activated, player);
			}

			public void Deactivate(TankPlayer.TankPlayerReference player)
			{
				if (!_activateableObject.localAuthority)
					return;

				if (!player.isNullReference)
				{
					int index = activatedPlayers.IndexOf(player);
					if (index >= 0)
						activatedPlayers.RemoveAt(index);
				}

				// The count drops even for a null or unlisted player, mirroring Activate, which
				// counts every call.
				_activationCount--;

				if (!activated)
					return;

				// Stays on while the count still meets the minimum, for example 3 dropping to 2
				// with a minimum of 2.
				if (_activationCount >= _activateableObject.minimumActivationCount)
					return;

				activated = false;
				_activateableObject.OnSwitchHubActiveChanged(activated, player);
			}
		}
	}
}
