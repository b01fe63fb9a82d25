/*
 * Runs a battle royale mode whose rules run only on the server: Update drives the states Waiting,
 * Starting, Running stage by stage, Ending, then Waiting again. Each server change goes through
 * SetState(state, stage), which picks the stage's circles and queues a SetStateMessage. Clients
 * apply those messages through the five-argument SetState, with participant, team-eliminated and
 * results messages kept in the same dictionaries. A client joining late gets the whole picture
 * from SerializeNetworkState in the same order. The static queries read the one live instance and
 * fall back to neutral values when none exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.TankComponents;
using Utilities.Networking;

namespace Game
{
	/// <summary>
	/// Last team standing inside an arena circle. The server waits for enough players, counts down,
	/// then takes the players whose tanks are in the arena as the field. The circle shrinks stage
	/// by stage toward a smaller circle inside the last, tanks in the arena but outside the circle
	/// take damage ticks, and a team whose players are all destroyed is out with its place (the
	/// winner's place is 0). The last team wins, its players get their reward, and after a while
	/// a new round waits for players. Spawn points in the arena are closed while a round runs.
	/// Clients follow through messages, the way the red zone does.
	/// </summary>
	public class BattleRoyale : NetworkWorldAlwaysVisibleMonoBehaviour
	{
		/// <summary>
		/// Each stage holds for waitTime seconds, then moves the circle over closeTime seconds to a
		/// circle of the given radius.
		/// </summary>
		[Serializable]
		public class Stage
		{
			public float waitTime = 30f;
			public float closeTime = 30f;
			public float radius;
		}

		public class Results
		{
			public TankPlayerTeam.TankPlayerTeamReference winningTeam;
			public List<TankPlayer.TankPlayerReference> winningPlayers = new List<TankPlayer.TankPlayerReference>();
		}

		/// <summary>
		/// A player in the current round. Its score counts kills of other players made while it was
		/// alive.
		/// </summary>
		protected class Participant
		{
			public TankPlayer.TankPlayerReference player;
			public TankPlayerTeam.TankPlayerTeamReference team;
			public bool alive;
			public int score;
		}

		/// <summary>
		/// Each of these events is raised on the server and on clients.
		/// </summary>
		public static Action onStateChanged;
		public static Action<TankPlayerTeam.TankPlayerTeamReference> onTeamWon;
		public static Action<TankPlayerTeam.TankPlayerTeamReference, int> onTeamEliminated;
		public static Action onSpawnPointsChanged;

		/// <summary>
		/// Set in Awake and cleared only by the same instance's OnDestroy.
		/// </summary>
		private static BattleRoyale _instance;

		/// <summary>
		/// Compared with the count of all connected players, not only those in the arena.
		/// </summary>
		[Header("Round Settings")]
		public int minPlayers = 8;
		public float startDelay = 10f;
		public float endDuration = 10f;

		[Header("Circle Settings")]
		public BattleRoyaleCircle arena;
		/// <summary>
		/// Played in order. After the last stage closes, its end circle stays in place.
		/// </summary>
		public Stage[] stages;

		[Header("Damage Settings")]
		public float damageTickInterval = 0.5f;
		public int damageTickAmount = 10;

		protected BattleRoyaleState _state;
		protected int _stage;
		/// <summary>
		/// The Time.time at which the current state or stage began. On clients it is backdated by
		/// the time the server had already spent in it.
		/// </summary>
		protected float _stateStartTime;
		protected BattleRoyaleCircle _startCircle;
		protected BattleRoyaleCircle _endCircle;
		protected int _startingTeams;
		/// <summary>
		/// After each elimination this is also the place given to the team just knocked out.
		/// </summary>
		protected int _remainingTeams;
		protected Results _results;
		protected float _lastDamageTickedTime;
		/// <summary>
		/// Keyed by the player's id index, which is the key used by kills, removals and messages
		/// alike.
		/// </summary>
		protected Dictionary<int, Participant> _participants;
		/// <summary>
		/// A team's final place, with 0 for the winner, so 0 also means "not out".
		/// </summary>
		protected Dictionary<TankPlayerTeam.TankPlayerTeamReference, int> _teamPlaces;

		protected NetworkWorldIdMessageHandlerDelayed<SetStateMessage> _setStateMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<SetParticipantMessage> _setParticipantMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<TeamEliminatedMessage> _teamEliminatedMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<ResultsMessage> _resultsMessageHandler;

		#region Static Queries
		public static bool active { get { return _instance != null; } }
		/// <summary>
		/// Reads as Waiting when no instance exists, so callers need no null check.
		/// </summary>
		public static BattleRoyaleState state { get { return active ? _instance._state : BattleRoyaleState.Waiting; } }
		public static Results results { get { return active ? _instance._results : null; } }
		public static int playersRequiredToStart { get { return active ? _instance.minPlayers : 0; } }
		public static int startingTeams { get { return active ? _instance._startingTeams : 0; } }
		public static int remainingTeams { get { return active ? _instance._remainingTeams : 0; } }

		/// <summary>
		/// The circle the current stage closes to.
		/// </summary>
		public static BattleRoyaleCircle endCircle { get { return active ? _instance._endCircle : default(BattleRoyaleCircle); } }

		public static bool circleClosing
		{
			// True once the stage's wait time has passed, including after the last stage has
			// finished closing.
			get { return state == BattleRoyaleState.Running && _instance.GetStageTime() >= _instance.stages[_instance._stage].waitTime; }
		}

		public static float timeUntilStart
		{
			get { return state == BattleRoyaleState.Starting ? _instance.startDelay - _instance.GetStateTime() : 0f; }
		}

		public static float timeUntilCircleStartClose
		{
			get { return state == BattleRoyaleState.Running ? _instance.stages[_instance._stage].waitTime - _instance.GetStageTime() : 0f; }
		}

		public static float timeUntilCircleFinishClose
		{
			get { return state == BattleRoyaleState.Running ? _instance.GetStageDuration(_instance._stage) - _instance.GetStageTime() : 0f; }
		}

		public static float timeUntilFinalCircleClose
		{
			// The remaining time of this stage plus the full durations of later stages. For
			// example, with stages of (30, 30), (20, 20) and (10, 10) and 10 seconds into stage 0:
			// 50 + 40 + 20 = 110. The result is clamped at 0 once the last stage outlasts its
			// duration.
			get
			{
				if (state != BattleRoyaleState.Running)
				{
					return 0f;
				}

				float time = timeUntilCircleFinishClose;
				for (int i = _instance._stage + 1; i < _instance.stages.Length; i++)
				{
					time += _instance.GetStageDuration(i);
				}
				return Mathf.Max(time, 0f);
			}
		}

		public static int localPlayerScore
		{
			get
			{
				Participant participant = GetLocalParticipant();
				return participant == null ? 0 : participant.score;
			}
		}

		/// <summary>
		/// The place of the local player's team once it is out, else 0.
		/// </summary>
		public static int localPlayerPlace
		{
			get
			{
				Participant participant = GetLocalParticipant();
				int place;
				// A winner also reads 0, the same as a team still in play.
				return participant != null && _instance._teamPlaces.TryGetValue(participant.team, out place) ? place : 0;
			}
		}

		public static bool localPlayerInBattleRoyale
		{
			get
			{
				Participant participant = GetLocalParticipant();
				return participant != null && participant.alive;
			}
		}

		public static bool localPlayerAliveAndInBattleRoyale
		{
			// Also requires the local player to have a tank right now.
			get { return localPlayerInBattleRoyale && !TankPlayerController.localPlayerController.player.tank.isNull; }
		}

		public static bool PositionInBattleRoyale(Vector2 position)
		{
			// Only x and y count, and a point exactly on the arena edge is inside.
			return active && (position - _instance.arena.position).sqrMagnitude <= _instance.arena.radius * _instance.arena.radius;
		}

		/// <summary>
		/// No one spawns in the arena while a round runs.
		/// </summary>
		public static bool SpawnPointValid(SpawnPoint spawnPoint)
		{
			// A spawn point is refused only when all three hold: the mode is active, a round is
			// running, and the point is in the arena.
			return !active || _instance._state != BattleRoyaleState.Running || !PositionInBattleRoyale(spawnPoint.transform.position);
		}

		protected static Participant GetLocalParticipant()
		{
			// Null when the mode is off, there is no local controller or player, or that player is
			// not in this round.
			if (!active || TankPlayerController.localPlayerController == null || TankPlayerController.localPlayerController.player == null)
			{
				return null;
			}

			Participant participant;
			_instance._participants.TryGetValue(TankPlayerController.localPlayerController.player.id.index, out participant);
			return participant;
		}
		#endregion

		/// <summary>
		/// The circle now: the stage's start circle, moving to its end circle while it closes.
		/// </summary>
		public BattleRoyaleCircle currentCircle
		{
			// Interpolation runs from the wait time to the stage's full duration. For example,
			// with a wait of 30, a duration of 60 and a stage time of 45, progress is 0.5 and the
			// circle sits halfway. InverseLerp clamps progress to 0 before the wait ends and to 1
			// after.
			get
			{
				if (_state != BattleRoyaleState.Running)
				{
					return arena;
				}

				float progress = Mathf.InverseLerp(stages[_stage].waitTime, GetStageDuration(_stage), GetStageTime());
				return new BattleRoyaleCircle(Vector2.Lerp(_startCircle.position, _endCircle.position, progress), Mathf.Lerp(_startCircle.radius, _endCircle.radius, progress));
			}
		}

		protected override void Awake()
		{
			base.Awake();

			_instance = this;
			_participants = new Dictionary<int, Participant>();
			_teamPlaces = new Dictionary<TankPlayerTeam.TankPlayerTeamReference, int>();
			// Outside a round, both circles are the arena itself.
			_startCircle = _endCircle = arena;
			_stateStartTime = Time.time;

			// Message handlers are created on server and clients alike; only the game event
			// subscriptions below are server-only.
			_setStateMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetStateMessage>(id, OnSetStateMessageReceived);
			_setParticipantMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetParticipantMessage>(id, OnSetParticipantMessageReceived);
			_teamEliminatedMessageHandler = new NetworkWorldIdMessageHandlerDelayed<TeamEliminatedMessage>(id, OnTeamEliminatedMessageReceived);
			_resultsMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ResultsMessage>(id, OnResultsMessageReceived);

			if (NetworkTransportManager.configuration.state == NetworkTransportManagerState.Client)
			{
				return;
			}

			PlayerTank.onTankDestroyedServer += OnTankDestroyedServer;
			TankPlayer.onPlayerRemoved += OnPlayerRemoved;
		}

		protected void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}

			// Removing handlers that a client never added has no effect, so this is fine on both
			// sides.
			PlayerTank.onTankDestroyedServer -= OnTankDestroyedServer;
			TankPlayer.onPlayerRemoved -= OnPlayerRemoved;
		}

		protected void Update()
		{
			// Clients never advance state on their own and only follow messages.
			if (NetworkTransportManager.configuration.state == NetworkTransportManagerState.Client)
			{
				return;
			}

			switch (_state)
			{
				case BattleRoyaleState.Waiting:
					// Needs enough players overall and at least two teams with tanks in the arena.
					if (TankPlayer.playerCount >= minPlayers && CountTeamsInArena() >= 2)
					{
						SetState(BattleRoyaleState.Starting, 0);
					}
					break;

				case BattleRoyaleState.Starting:
					// Goes back to Waiting if players leave during the countdown.
					if (TankPlayer.playerCount < minPlayers)
					{
						SetState(BattleRoyaleState.Waiting, 0);
					}
					else if (GetStateTime() >= startDelay)
					{
						StartRound();
					}
					break;

				case BattleRoyaleState.Running:
					// Moves to the next stage once this one has closed. The last stage is never
					// left, so its circle stays.
					if (GetStageTime() >= GetStageDuration(_stage) && _stage < stages.Length - 1)
					{
						SetState(BattleRoyaleState.Running, _stage + 1);
					}

					// One damage pass every damageTickInterval seconds while running.
					if (Time.time - _lastDamageTickedTime > damageTickInterval)
					{
						_lastDamageTickedTime = Time.time;
						DamageTanksOutsideCircle();
					}
					break;

				case BattleRoyaleState.Ending:
					// Clears the round's data only after endDuration, so results stay readable
					// while Ending.
					if (GetStateTime() >= endDuration)
					{
						_participants.Clear();
						_teamPlaces.Clear();
						_results = null;
						SetState(BattleRoyaleState.Waiting, 0);
					}
					break;
			}
		}

		protected float GetStateTime()
		{
			return Time.time - _stateStartTime;
		}

		/// <summary>
		/// Equals the state time, because each stage change goes through SetState, which resets the
		/// start time.
		/// </summary>
		protected float GetStageTime()
		{
			return GetStateTime();
		}

		/// <summary>
		/// For example, a stage with a wait of 30 and a close of 30 lasts 60 seconds.
		/// </summary>
		protected float GetStageDuration(int stage)
		{
			return stages[stage].waitTime + stages[stage].closeTime;
		}

		/// <summary>
		/// The teams of the players whose tanks are in the arena now.
		/// </summary>
		protected int CountTeamsInArena()
		{
			// The set counts each team once, however many of its players are in the arena.
			HashSet<TankPlayerTeam.TankPlayerTeamReference> teams = new HashSet<TankPlayerTeam.TankPlayerTeamReference>();
			for (int i = 0; i < TankPlayer.playerCount; i++)
			{
				PlayerTank tank = PlayerTank.GetTankForReference(TankPlayer.GetPlayer(i).tank);
				if (tank != null && PositionInBattleRoyale(tank.transform.position))
				{
					teams.Add(TankPlayer.GetPlayer(i).team);
				}
			}
			return teams.Count;
		}

		/// <summary>
		/// The field is every player whose tank is in the arena now; with fewer than two teams
		/// there, no round starts and the mode goes on waiting.
		/// </summary>
		protected void StartRound()
		{
			// Checked again because tanks may have left the arena during the countdown.
			if (CountTeamsInArena() < 2)
			{
				SetState(BattleRoyaleState.Waiting, 0);
				return;
			}

			_participants.Clear();
			_teamPlaces.Clear();
			_results = null;

			HashSet<TankPlayerTeam.TankPlayerTeamReference> teams = new HashSet<TankPlayerTeam.TankPlayerTeamReference>();

			for (int i = 0; i < TankPlayer.playerCount; i++)
			{
				TankPlayer player = TankPlayer.GetPlayer(i);
				PlayerTank tank = PlayerTank.GetTankForReference(player.tank);

				if (tank == null || !PositionInBattleRoyale(tank.transform.position))
				{
					continue;
				}

				// Only players whose tanks are in the arena at this moment join; anyone outside
				// sits the round out.
				Participant participant = new Participant();
				participant.player = new TankPlayer.TankPlayerReference(player);
				participant.team = participant.player.team;
				participant.alive = true;
				_participants.Add(player.id.index, participant);
				teams.Add(participant.team);
				SendParticipant(participant);
			}

			// Both start at the number of teams in the field.
			_startingTeams = _remainingTeams = teams.Count;
			SetState(BattleRoyaleState.Running, 0);
		}

		/// <summary>
		/// Server-side state change. Stage 0 starts from the arena and later stages start from the
		/// previous end circle. The end radius is capped at the start radius, and the center moves
		/// by a random point in the unit circle scaled by the difference of the radii, which keeps
		/// the end circle inside the start. For example, with a start radius of 100 and a stage
		/// radius of 60, the center moves at most 40.
		/// </summary>
		protected void SetState(BattleRoyaleState state, int stage)
		{
			if (state == BattleRoyaleState.Running)
			{
				// Each stage closes to a circle inside the one before.
				_startCircle = stage == 0 ? arena : _endCircle;
				float radius = Mathf.Min(stages[stage].radius, _startCircle.radius);
				_endCircle = new BattleRoyaleCircle(_startCircle.position + UnityEngine.Random.insideUnitCircle * (_startCircle.radius - radius), radius);
			}

			// The state time is 0 here and in the message, so each client counts the stage from
			// when it applies the message.
			SetState(state, stage, 0f, _startCircle, _endCircle);

			SetStateMessage message = _setStateMessageHandler.QueueMessage();
			message.state = _state;
			// The stage and team counts are sent as bytes, which holds values up to 255.
			message.stage = (byte)_stage;
			message.stateTime = 0f;
			message.startCircle = _startCircle;
			message.endCircle = _endCircle;
			message.startingTeams = (byte)_startingTeams;
			message.remainingTeams = (byte)_remainingTeams;
		}

		/// <summary>
		/// Shared by server and clients. onStateChanged and onSpawnPointsChanged fire only when the
		/// state itself changes, not on a stage change within Running.
		/// </summary>
		protected void SetState(BattleRoyaleState state, int stage, float stateTime, BattleRoyaleCircle startCircle, BattleRoyaleCircle endCircle)
		{
			bool changed = state != _state;

			_state = state;
			_stage = stage;
			// Backdating by stateTime lets a snapshot resume mid-stage.
			_stateStartTime = Time.time - stateTime;
			_startCircle = startCircle;
			_endCircle = endCircle;

			if (changed)
			{
				if (onStateChanged != null)
				{
					onStateChanged();
				}

				if (onSpawnPointsChanged != null)
				{
					onSpawnPointsChanged();
				}
			}
		}

		/// <summary>
		/// Damages tanks inside the arena but outside the current circle. Tanks outside the arena
		/// are left alone, and the damage is credited to no player.
		/// </summary>
		protected void DamageTanksOutsideCircle()
		{
			BattleRoyaleCircle circle = currentCircle;

			for (int i = 0; i < TankPlayer.playerCount; i++)
			{
				PlayerTank tank = PlayerTank.GetTankForReference(TankPlayer.GetPlayer(i).tank);

				if (tank == null)
				{
					continue;
				}

				Vector2 position = tank.transform.position;

				if (PositionInBattleRoyale(position) && (position - circle.position).sqrMagnitude > circle.radius * circle.radius)
				{
					tank.Damage(TankPlayer.TankPlayerReference.nullReference, damageTickAmount, false);
				}
			}
		}

		protected void OnTankDestroyedServer(PlayerTank tank, TankPlayer.TankPlayerReference attacker)
		{
			if (_state != BattleRoyaleState.Running)
			{
				return;
			}

			Participant killer;
			// A kill is credited only to a participant still alive who is not the victim; suicides
			// and outside damage score nothing.
			if (attacker != tank.player && _participants.TryGetValue(attacker.playerId, out killer) && killer.alive)
			{
				killer.score++;
				SendParticipant(killer);
			}

			// Does nothing when the destroyed tank's player is not in the round or is already out.
			EliminatePlayer(tank.player.playerId);
		}

		protected void OnPlayerRemoved(TankPlayer player)
		{
			// Leaving during a round counts the same as being destroyed.
			if (_state == BattleRoyaleState.Running)
			{
				EliminatePlayer(player.id.index);
			}
		}

		protected void EliminatePlayer(int playerId)
		{
			Participant participant;
			if (!_participants.TryGetValue(playerId, out participant) || !participant.alive)
			{
				return;
			}

			participant.alive = false;
			SendParticipant(participant);

			// While any teammate is alive, the team stays in and nothing more happens.
			foreach (Participant other in _participants.Values)
			{
				if (other.alive && other.team == participant.team)
				{
					return;
				}
			}

			_remainingTeams--;
			// The place is the count left after this team. For example, with 4 teams the first out
			// gets 3, then 2, then 1, and the winner gets 0.
			_teamPlaces[participant.team] = _remainingTeams;

			TeamEliminatedMessage message = _teamEliminatedMessageHandler.QueueMessage();
			message.team = participant.team;
			message.place = (byte)_remainingTeams;

			if (onTeamEliminated != null)
			{
				onTeamEliminated(participant.team, _remainingTeams);
			}

			// The round ends when one team or none is left.
			if (_remainingTeams <= 1)
			{
				EndRound();
			}
		}

		/// <summary>
		/// The team with players left wins; its players get their reward.
		/// </summary>
		protected void EndRound()
		{
			// The winning team is taken from any participant still alive. If none is alive it
			// stays the null reference, so no one is rewarded and onTeamWon is not raised.
			_results = new Results();
			_results.winningTeam = TankPlayerTeam.TankPlayerTeamReference.nullReference;

			foreach (Participant participant in _participants.Values)
			{
				if (participant.alive)
				{
					_results.winningTeam = participant.team;
				}
			}

			foreach (Participant participant in _participants.Values)
			{
				if (!_results.winningTeam.isNullReference && participant.team == _results.winningTeam)
				{
					_results.winningPlayers.Add(participant.player);

					// Only players that still have an owner are given the reward.
					if (participant.player.owner != null)
					{
						participant.player.GiveBattleRoyaleReward();
					}
				}
			}

			// The winner's place is 0, written even when the winner is the null reference.
			_teamPlaces[_results.winningTeam] = 0;

			// Queued before the Ending state message, so clients receive the results before the
			// state change.
			ResultsMessage message = _resultsMessageHandler.QueueMessage();
			message.results = _results;

			SetState(BattleRoyaleState.Ending, 0);

			if (onTeamWon != null && !_results.winningTeam.isNullReference)
			{
				onTeamWon(_results.winningTeam);
			}
		}

		protected void SendParticipant(Participant participant)
		{
			SetParticipantMessage message = _setParticipantMessageHandler.QueueMessage();
			message.player = participant.player;
			message.team = participant.team;
			message.alive = participant.alive;
			// The score is sent as a short.
			message.score = (short)participant.score;
		}

		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			// The snapshot order must match DeserializeNetworkState: state first, then
			// participants, then results.
			SetStateMessage.WriteState(writer, _state, (byte)_stage, GetStateTime(), _startCircle, _endCircle, (byte)_startingTeams, (byte)_remainingTeams);

			// The participant count is written as a byte.
			writer.Write((byte)_participants.Count);
			foreach (Participant participant in _participants.Values)
			{
				SetParticipantMessage.WriteParticipant(writer, participant.player, participant.team, participant.alive, (short)participant.score);
			}

			writer.Write(_results != null);
			if (_results != null)
			{
				ResultsMessage.WriteResults(writer, _results);
			}
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			SetStateMessage message = new SetStateMessage();
			message.ReadState(reader);
			// The state is applied first, so a Waiting snapshot clears old participants before the
			// new ones are read. One message object is reused for every participant.
			OnSetStateMessageReceived(message, 0f);

			int count = reader.ReadByte();
			SetParticipantMessage participant = new SetParticipantMessage();
			for (int i = 0; i < count; i++)
			{
				participant.ReadParticipant(reader);
				OnSetParticipantMessageReceived(participant, 0f);
			}

			_results = reader.ReadBool() ? ResultsMessage.ReadResults(reader) : null;
		}

		#region Client Messages
		protected void OnSetStateMessageReceived(SetStateMessage message, float timeSinceMessageReceived)
		{
			_startingTeams = message.startingTeams;
			_remainingTeams = message.remainingTeams;

			// Waiting starts a fresh round, so the previous round's data is dropped here as it is
			// on the server.
			if (message.state == BattleRoyaleState.Waiting)
			{
				_participants.Clear();
				_teamPlaces.Clear();
				_results = null;
			}

			SetState(message.state, message.stage, message.stateTime, message.startCircle, message.endCircle);
		}

		protected void OnSetParticipantMessageReceived(SetParticipantMessage message, float timeSinceMessageReceived)
		{
			Participant participant;
			// Adds the participant if unknown, otherwise overwrites it with the latest values.
			if (!_participants.TryGetValue(message.player.playerId, out participant))
			{
				participant = new Participant();
				_participants.Add(message.player.playerId, participant);
			}

			participant.player = message.player;
			participant.team = message.team;
			participant.alive = message.alive;
			participant.score = message.score;
		}

		protected void OnTeamEliminatedMessageReceived(TeamEliminatedMessage message, float timeSinceMessageReceived)
		{
			_teamPlaces[message.team] = message.place;
			// The place doubles as the number of teams still in play.
			_remainingTeams = message.place;

			if (onTeamEliminated != null)
			{
				onTeamEliminated(message.team, message.place);
			}
		}

		protected void OnResultsMessageReceived(ResultsMessage message, float timeSinceMessageReceived)
		{
			_results = message.results;
			// Mirrors the server by marking the winner's place as 0.
			_teamPlaces[_results.winningTeam] = 0;

			if (onTeamWon != null && !_results.winningTeam.isNullReference)
			{
				onTeamWon(_results.winningTeam);
			}
		}
		#endregion

		#region Messages
		/// <summary>
		/// Sent reliably in order to all remote peers, and applied without playback delay.
		/// </summary>
		[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
		protected class SetStateMessage : NetworkWorldIdMessage<SetStateMessage>
		{
			public BattleRoyaleState state;
			public byte stage;
			public float stateTime;
			public BattleRoyaleCircle startCircle;
			public BattleRoyaleCircle endCircle;
			public byte startingTeams;
			public byte remainingTeams;

			/// <summary>
			/// WriteState and ReadState are used by both this message and the snapshot, so their
			/// field order must stay the same.
			/// </summary>
			public static void WriteState(BitWriter writer, BattleRoyaleState state, byte stage, float stateTime, BattleRoyaleCircle startCircle, BattleRoyaleCircle endCircle, byte startingTeams, byte remainingTeams)
			{
				writer.Write((byte)state);
				writer.Write(stage);
				writer.Write(stateTime);
				WriteCircle(writer, startCircle);
				WriteCircle(writer, endCircle);
				writer.Write(startingTeams);
				writer.Write(remainingTeams);
			}

			public void ReadState(BitReader reader)
			{
				state = (BattleRoyaleState)reader.ReadByte();
				stage = reader.ReadByte();
				stateTime = reader.ReadFloat();
				startCircle = ReadCircle(reader);
				endCircle = ReadCircle(reader);
				startingTeams = reader.ReadByte();
				remainingTeams = reader.ReadByte();
			}

			/// <summary>
			/// A circle is three floats: x, y, radius.
			/// </summary>
			protected static void WriteCircle(BitWriter writer, BattleRoyaleCircle circle)
			{
				writer.Write(circle.position.x);
				writer.Write(circle.position.y);
				writer.Write(circle.radius);
			}

			protected static BattleRoyaleCircle ReadCircle(BitReader reader)
			{
				return new BattleRoyaleCircle(new Vector2(reader.ReadFloat(), reader.ReadFloat()), reader.ReadFloat());
			}

			protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
			{
				WriteState(writer, state, stage, stateTime, startCircle, endCircle, startingTeams, remainingTeams);
			}

			protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
			{
				ReadState(reader);
			}

			protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
			{
				return 0f;
			}
		}

		[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
		protected class SetParticipantMessage : NetworkWorldIdMessage<SetParticipantMessage>
		{
			public TankPlayer.TankPlayerReference player;
			public TankPlayerTeam.TankPlayerTeamReference team;
			public bool alive;
			public short score;

			/// <summary>
			/// Shared by this message and the snapshot, so WriteParticipant and ReadParticipant
			/// must keep the same order.
			/// </summary>
			public static void WriteParticipant(BitWriter writer, TankPlayer.TankPlayerReference player, TankPlayerTeam.TankPlayerTeamReference team, bool alive, short score)
			{
				TankPlayer.SerializeTankPlayerReference(writer, player);
				TankPlayerTeam.SerializeTankPlayerTeamReference(writer, team);
				writer.Write(alive);
				writer.Write(score);
			}

			public void ReadParticipant(BitReader reader)
			{
				player = TankPlayer.DeserializeTankPlayerReference(reader);
				team = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
				alive = reader.ReadBool();
				score = reader.ReadShort();
			}

			protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
			{
				WriteParticipant(writer, player, team, alive, score);
			}

			protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
			{
				ReadParticipant(reader);
			}

			protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
			{
				return 0f;
			}
		}

		[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
		protected class TeamEliminatedMessage : NetworkWorldIdMessage<TeamEliminatedMessage>
		{
			public TankPlayerTeam.TankPlayerTeamReference team;
			public byte place;

			protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
			{
				TankPlayerTeam.SerializeTankPlayerTeamReference(writer, team);
				writer.Write(place);
			}

			protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
			{
				team = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
				place = reader.ReadByte();
			}

			protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
			{
				return 0f;
			}
		}

		[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
		protected class ResultsMessage : NetworkWorldIdMessage<ResultsMessage>
		{
			public Results results;

			public static void WriteResults(BitWriter writer, Results results)
			{
				TankPlayerTeam.SerializeTankPlayerTeamReference(writer, results.winningTeam);
				// The number of winning players is written as a byte.
				writer.Write((byte)results.winningPlayers.Count);
				for (int i = 0; i < results.winningPlayers.Count; i++)
				{
					TankPlayer.SerializeTankPlayerReference(writer, results.winningPlayers[i]);
				}
			}

			public static Results ReadResults(BitReader reader)
			{
				Results results = new Results();
				results.winningTeam = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
				int count = reader.ReadByte();
				for (int i = 0; i < count; i++)
				{
					results.winningPlayers.Add(TankPlayer.DeserializeTankPlayerReference(reader));
				}
				return results;
			}

			protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
			{
				WriteResults(writer, results);
			}

			protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
			{
				results = ReadResults(reader);
			}

			protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
			{
				return 0f;
			}
		}
		#endregion
	}
}
