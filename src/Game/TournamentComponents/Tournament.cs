/*
 * Runs a repeating, timed tournament cycle on the server and follows it on clients. On the server,
 * TournamentManagerInternal.Update moves through three phases: down time with no tournament, a
 * running tournament, and a finished tournament. A finished tournament keeps its results up for
 * tournamentResultsTime and is then cleared. Every phase is timed from one static _stateStartTime,
 * which each transition resets and sends to clients. Each Tournament keeps its participants sorted
 * by score, with rank equal to list index, and copies the first maxScoreboardSize of them into
 * topParticipants.
 */
using System;
using System.Collections.Generic;
using Game.TournamentComponents.Messages;
using UnityEngine;
using Utilities.Networking;
using Utilities.Singletons;

namespace Game.TournamentComponents
{
	public abstract class Tournament : NetworkWorldConnectionVisibleMonoBehaviour
	{
		//CONSTANTS
		public const int maxScoreboardSize = 3;

		//SHARED
		public static Action onTournamentStarted;
		public static Action onTournamentEnded;

		public string displayName;
		public string displayDescription;

		public float maxDuration;
		public float maxScore;

		//NON-SERIALIZED
		private static Tournament.TournamentManagerInternal _manager;
		/// <summary>
		/// Time.time at which the current phase began. On clients it is rebuilt from the elapsed
		/// time the server sends.
		/// </summary>
		private static float _stateStartTime;
		private static int _nextTournamentIndex;

		private List<ITournamentParticipant> _participants;
		private TournamentVisibilityProvider _visibilityProvider;
		private ITournamentParticipant[] _topParticipants;
		
		//PROPERTIES
		public static Tournament activeTournament { get; private set; }

		public static bool tournamentsEnabled { get { return _manager != null; } }
		/// <summary>
		/// Returns null while a tournament is running, so a prefab is only picked between
		/// tournaments.
		/// </summary>
		public static Tournament nextTournamentPrefab { get { return _manager == null || activeTournament != null ? null : _manager.tournamentPrefabs[_nextTournamentIndex]; } }
		public static bool isActiveTournament { get { return activeTournament != null; } }
		/// <summary>
		/// Returns -1 while a tournament is active. For example, a start of 100, a down time of 30
		/// and Time.time 120 give 10.
		/// </summary>
		public static float timeUntilTournamentStarts	{ get { return activeTournament != null ? -1f : _stateStartTime + _manager.tournamentDownTime - Time.time; } }
		/// <summary>
		/// Returns -1 with no tournament or once it has finished. Otherwise this is the time left
		/// in the phase, counted from the same _stateStartTime.
		/// </summary>
		public static float timeUntilTournamentEnds		{ get { return activeTournament == null || activeTournament.finished ? -1f : _stateStartTime + activeTournament.maxDuration - Time.time; } }
		/// <summary>
		/// Counts only in the results phase, whose start EndTournament's caller resets.
		/// </summary>
		public static float timeUntilTournamentResultsFinished { get { return activeTournament == null || !activeTournament.finished ? -1f : _stateStartTime + _manager.tournamentResultsTime - Time.time; } }
		public static float maxTournamentDuration { get { return activeTournament == null ? -1f : activeTournament.maxDuration; } }
		public static float maxTournamentScore { get { return activeTournament == null ? -1f : activeTournament.maxScore; } }

		public bool finished { get; protected set; }
		public ITournamentParticipant[] topParticipants { get { return _topParticipants; } }


		//EVENTS
		private static void CreateStaticVariables(Tournament.TournamentManagerInternal manager)
		{
			// Later managers leave the statics to the first one.
			if (_manager != null)
				return;

			_manager = manager;

			TournamentParticipantData<KDTournamentPlayerData	>.OnNetworkWorldCreated();
			TournamentParticipantData<KDTournamentTeamData		>.OnNetworkWorldCreated();
		}

		/// <summary>
		/// Clears the active tournament without raising onTournamentEnded.
		/// </summary>
		private static void DestroyStaticVariables()
		{
			activeTournament = null;
			_manager = null;

			TournamentParticipantData<KDTournamentPlayerData	>.OnNetworkWorldDestroyed();
			TournamentParticipantData<KDTournamentTeamData		>.OnNetworkWorldDestroyed();
		}

		private static void StartTournament()
		{
			// Server only: nothing happens while one is active or when no prefab is available.
			if (activeTournament != null)
				return;

			var prefab = nextTournamentPrefab;
			if (prefab == null)
				return;

			var tournament = NetworkWorldRecycleableMonoBehaviour.CreateNetworkObjectServer(prefab) as Tournament;
			// finished is cleared before OnBeginTournament so CheckFinished later runs on a fresh
			// tournament.
			tournament.finished = false;

			// OnBeginTournament runs before activeTournament is set, so the static is still null
			// during it.
			tournament.OnBeginTournament();
			OnTournamentCreated(tournament);
		}

		private static void EndTournament()
		{
			// Repeat calls are ignored. finished is set before OnEndTournament runs.
			if (activeTournament == null || activeTournament.finished)
				return;

			activeTournament.finished = true;
			activeTournament.OnEndTournament();
		}

		private static void ClearTournament()
		{
			// Only a finished tournament can be cleared. Its network object is destroyed before
			// activeTournament is nulled and onTournamentEnded fires.
			if (activeTournament == null || !activeTournament.finished)
				return;

			activeTournament.OnClearTournament();
			NetworkWorldRecycleableMonoBehaviour.DestroyNetworkObjectServer(activeTournament);
			OnTournamentDestroyed();
		}

		private static void OnTournamentCreated(Tournament tournament)
		{
			// Server and client both come through here, and the guard keeps onTournamentStarted
			// from firing twice for one tournament.
			if (activeTournament != null)
				return;

			activeTournament = tournament;

			if (onTournamentStarted != null)
				onTournamentStarted();
		}

		private static void OnTournamentDestroyed()
		{
			// The guard means onTournamentEnded fires once, whether the server clears the
			// tournament or a client receives its removal.
			if (activeTournament == null)
				return;

			activeTournament = null;

			if (onTournamentEnded != null)
				onTournamentEnded();
		}

		//Virtuals
		public abstract ITournamentParticipant GetParticipantForPlayer(TankPlayer player);
		public abstract ITournamentParticipant GetParticipantForPlayer(TankPlayer.TankPlayerReference player);

		protected abstract void OnBeginTournament();
		protected abstract void OnEndTournament();
		protected abstract void OnClearTournament();

		//MonoBehaviour
		protected override void Awake()
		{
			base.Awake();

			// A fixed-size array: slots past the participant count stay null.
			_topParticipants = new ITournamentParticipant[maxScoreboardSize];

			_participants = new List<ITournamentParticipant>();
			_visibilityProvider = new TournamentVisibilityProvider();
			// Registers the provider with the base class, so it takes part in deciding which
			// connections see this object.
			AddVisibilityProvider(_visibilityProvider);
		}

		//NetworkWorldMonoBehaviour
		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(finished);
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			// Receiving state makes this object the client's active tournament, unless one is
			// already set.
			finished = reader.ReadBool();
			OnTournamentCreated(this);
		}
		
		protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
		{
			base.DeserializeNetworkRemovalData(reader, messageDelay);
			OnTournamentDestroyed();
		}

		//Internal
		protected virtual bool CheckFinished()
		{
			// The tournament is done when its duration has run out or the leader has reached
			// maxScore; a limit of zero or less turns that check off. For example, with
			// maxDuration 300 and a start of 100, it finishes at Time.time 400.
			return (maxDuration > 0f && _stateStartTime + maxDuration <= Time.time)
				|| (maxScore > 0f && _participants.Count > 0 && _participants[0] != null && _participants[0].score >= maxScore);
		}

		protected void AddTournamentParticipant(ITournamentParticipant participant)
		{
			// The new participant is appended with rank equal to the old count and then moved up
			// by score.
			participant.rank = _participants.Count;
			_participants.Add(participant);

			UpdateTournamentParticipantRank(participant);

			// UpdateTournamentParticipantRank refreshes the board only when the rank changed, so a
			// participant that stays last is refreshed here.
			if (participant.rank == _participants.Count - 1)
				RefreshTopRankedParticipants();

		}

		protected void RemoveTournamentParticipant(ITournamentParticipant participant)
		{
			// This relies on rank matching the list index. Everyone after the removed participant
			// moves up one place. For example, removing rank 1 of 4 turns ranks 2 and 3 into 1 and
			// 2.
			_participants.RemoveAt(participant.rank);
			
			for (int i = participant.rank; i < _participants.Count; i++)
				_participants[i].rank--;
			
			RefreshTopRankedParticipants();
		}

		protected void UpdateTournamentParticipantRank(ITournamentParticipant participant)
		{
			// An insertion step: the participant moves up past anyone it strictly outscores, then
			// down past anyone who strictly outscores it, so ties keep their order. For example,
			// scores [10,8,5] with the last one raised to 9: the 8 moves to rank 2, the 10 stops
			// the climb, and the result is [10,9,8].
			int index = participant.rank;

			while (index > 0 && participant.score > _participants[index-1].score)
			{
				var other = _participants[index-1];
				other.rank++;
				
				index--;
				// Each participant passed is written to its new slot at once. The moving
				// participant's old slot is overwritten meanwhile and only filled again after the
				// loops.
				_participants[other.rank] = other;
			}

			while (index < _participants.Count - 1 && participant.score < _participants[index+1].score)
			{
				var other = _participants[index+1];
				other.rank--;

				index++;
				_participants[other.rank] = other;
			}

			// The list entry and the board are written only when the rank actually changed.
			if (index != participant.rank)
			{
				participant.rank = index;
				_participants[participant.rank] = participant;

				RefreshTopRankedParticipants();
			}
		}

		protected void RefreshTopRankedParticipants()
		{
			// Copies the first entries of the ranked list and pads the remaining slots with null.
			for (int i = 0; i < _topParticipants.Length; i++)
			{
				if (i < _participants.Count)
					_topParticipants[i] = _participants[i];
				else
					_topParticipants[i] = null;
			}
		}

		/// <summary>
		/// These client handlers work from each participant's rank alone and update only
		/// topParticipants, never _participants.
		/// </summary>
		protected void OnParticipantDataCreatedClient(ITournamentParticipant participant)
		{
			if (participant.rank < _topParticipants.Length)
				_topParticipants[participant.rank] = participant;
		}

		protected void OnParticipantDataDestroyedClient(ITournamentParticipant participant)
		{
			// The slot is cleared only if it still holds this participant, so a participant that
			// has already taken the slot is kept.
			if (participant.rank < _topParticipants.Length && _topParticipants[participant.rank] == participant)
				_topParticipants[participant.rank] = null;
		}

		protected void OnParticipantRankUpdatedClient(ITournamentParticipant participant, int oldRank)
		{
			// The old slot is freed first, but only if it still points here. Then the participant
			// is placed at its new rank when that rank is on the board.
			if (oldRank < _topParticipants.Length && _topParticipants[oldRank] == participant)
				_topParticipants[oldRank] = null;

			if (participant.rank < _topParticipants.Length)
				_topParticipants[participant.rank] = participant;
		}

		//INNER
		public class TournamentManagerInternal : NetworkWorldAlwaysVisibleMonoBehaviour
		{
			//SERIALIZED
			[Header("Tournaments")]
			public Tournament[] tournamentPrefabs;

			/// <summary>
			/// tournamentDownTime is the gap between a clear and the next start, and
			/// tournamentResultsTime is how long a finished tournament stays before clearing.
			/// tournamentStartDelay shortens only the first wait.
			/// </summary>
			[Header("Timing")]
			public float tournamentStartDelay;
			public float tournamentResultsTime;
			public float tournamentDownTime;

			[Header("Scoreboard")]
			public float maxScoreboardSize;

			//NON-SERIALIZED
			private NetworkWorldIdMessageHandlerDelayed<SetStateStartTime> _setStateStartTimeMessageHandler;
			/// <summary>
			/// A second handler for the same empty message type but bound to a different callback,
			/// so a finish can be told apart from a plain phase restart.
			/// </summary>
			private NetworkWorldIdMessageHandlerDelayed<SetStateStartTime> _finishActiveTournamentMessageHandler;
			private NetworkWorldIdMessageHandlerDelayed<SetNextTournamentIndex> _setNextTournamentIndexMessageHandler;

			//MonoBehaviour
			protected void Start()
			{
				Tournament.CreateStaticVariables(this);

				// The start is pushed back so the first tournament begins after
				// tournamentStartDelay rather than a full down time. For example, a down time of
				// 60, a delay of 10 and Time.time 5 give a start of -45, so the tournament starts
				// at 15.
				Tournament._stateStartTime = Time.time - (tournamentDownTime - tournamentStartDelay);
				// The integer Range excludes its maximum, so the index runs from 0 to Length - 1.
				Tournament._nextTournamentIndex = UnityEngine.Random.Range(0, tournamentPrefabs.Length);

				_setStateStartTimeMessageHandler		= new NetworkWorldIdMessageHandlerDelayed<SetStateStartTime	>(id, OnSetStateStartTimeMessageReceived);
				_finishActiveTournamentMessageHandler	= new NetworkWorldIdMessageHandlerDelayed<SetStateStartTime	>(id, OnFinishActiveTournamentMessageReceived);
				// The created callback gives each new index message its bit width.
				_setNextTournamentIndexMessageHandler	= new NetworkWorldIdMessageHandlerDelayed<SetNextTournamentIndex>(id, OnSetNextTournamentIndexMessageReceived, OnSetNextTournamentIndexMessageCreated);
			}

			protected void OnDestroy()
			{
				// Only the manager that owns the statics tears them down.
				if (Tournament._manager == this)
					Tournament.DestroyStaticVariables();
			}

			protected void Update()
			{
				// Only the server drives the transitions; clients follow through the messages and
				// the synced state.
				if (!NetworkTransportManager.instance.isServer)
					return;

				if (Tournament.activeTournament == null)
				{
					if (Tournament._stateStartTime + tournamentDownTime <= Time.time)
					{
						// The start time is reset and sent even if no tournament was created, so a
						// failed start waits another full down time.
						Tournament.StartTournament();

						Tournament._stateStartTime = Time.time;
						_setStateStartTimeMessageHandler.QueueMessage();
					}

					return;
				}

				if (!Tournament.activeTournament.finished && Tournament.activeTournament.CheckFinished())
				{
					Tournament.EndTournament();

					Tournament._stateStartTime = Time.time;
					_finishActiveTournamentMessageHandler.QueueMessage();

					// The next index is chosen at finish and sent to clients. nextTournamentPrefab
					// only exposes it once no tournament is active.
					_nextTournamentIndex = UnityEngine.Random.Range(0, tournamentPrefabs.Length);
					// QueueMessage returns the message, so the index is filled in directly.
					_setNextTournamentIndexMessageHandler.QueueMessage().nextTournamentIndex = Tournament._nextTournamentIndex;
				}

				// This can run in the same Update as the finish: the start was just reset, so a
				// tournamentResultsTime of zero or less clears the tournament immediately.
				if (Tournament.activeTournament.finished && Tournament.timeUntilTournamentResultsFinished <= 0f)
				{
					Tournament.ClearTournament();

					Tournament._stateStartTime = Time.time;
					_setStateStartTimeMessageHandler.QueueMessage();
				}
			}

			//NetworkWorldMonoBehaviour
			protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
			{
				// Elapsed time is sent rather than an absolute time because each peer has its own
				// Time.time.
				writer.Write(Time.time - Tournament._stateStartTime);
				// Both ends derive the width from their own prefab array, so the arrays must be
				// the same length.
				writer.Write(Tournament._nextTournamentIndex, tournamentPrefabs.Length.GetBitsForValue());
			}

			protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
			{
				float timeSinceStateStart = reader.ReadFloat();
				// For example, a reported 12 seconds elapsed, a delay of 0.2 and a local Time.time
				// of 50 give a start of 37.8.
				Tournament._stateStartTime = Time.time - (timeSinceStateStart + messageDelay);
				Tournament._nextTournamentIndex = reader.ReadInt(tournamentPrefabs.Length.GetBitsForValue());
			}

			//Events
			protected void OnSetNextTournamentIndexMessageCreated(SetNextTournamentIndex message)
			{
				message.nextTournamentIndexBits = tournamentPrefabs.Length.GetBitsForValue();
			}

			//Messages
			protected void OnSetStateStartTimeMessageReceived(SetStateStartTime message, float timeSinceMessageReceived)
			{
				// The handler's elapsed time since arrival is taken off, so the local start
				// matches when the message was handled.
				Tournament._stateStartTime = Time.time - timeSinceMessageReceived;
			}

			protected void OnFinishActiveTournamentMessageReceived(SetStateStartTime message, float timeSinceMessageReceived)
			{
				// Clients mark the tournament finished directly; OnEndTournament is not called
				// here.
				if (Tournament.activeTournament != null)
					Tournament.activeTournament.finished = true;

				Tournament._stateStartTime = Time.time - timeSinceMessageReceived;
			}

			protected void OnSetNextTournamentIndexMessageReceived(SetNextTournamentIndex message, float timeSinceMessageReceived)
			{
				Tournament._nextTournamentIndex = message.nextTournamentIndex;
			}
		}
	}

	/// <summary>
	/// The component type for the manager. It adds nothing, and being nested in Tournament gives
	/// its base access to Tournament's private statics.
	/// </summary>
	public class TournamentManager : Tournament.TournamentManagerInternal
	{
	}
}
