/*
 * Keeps a ranked list of participants on the server, plus a ten-slot top table indexed by rank
 * that both server and clients read. Each instance adds itself to a shared static registry in
 * Awake. On the server, subclasses add and remove participants and report score changes. Each
 * score change walks the participant into sorted position and recopies the top slots, and
 * LateUpdate then writes list positions back into rank. On clients, the OnParticipant...Client
 * methods place participants into the top slots from their replicated rank.
 */
namespace Game.LeaderboardComponents
{
	using System.Collections.Generic;
	using UnityEngine;
	using Utilities.Networking;
	using TankPlayerComponents;
	
	public abstract class Leaderboard : NetworkWorldAlwaysVisibleMonoBehaviour
	{
		public const int maxLeaderboardSize = 10;

		protected static List<Leaderboard> _leaderboards = null;

		public string displayName = null;

		private List<ILeaderboardParticipant> _participants = null;
		private ILeaderboardParticipant[] _topParticipants = null;

		public static int leaderboards { get { return _leaderboards == null ? 0 : _leaderboards.Count; } }
		/// <summary>
		/// Returns null when no leaderboard has registered or when index falls outside 0 to
		/// leaderboards-1.
		/// </summary>
		public static Leaderboard GetLeaderboard(int index)
		{
			if (_leaderboards == null ||
				index < 0 || index >= _leaderboards.Count)
			{
				return null;
			}
			return _leaderboards[index];
		}

		public abstract ILeaderboardParticipant GetParticipantForPlayer(TankPlayer player);
		public abstract ILeaderboardParticipant GetParticipantForPlayer(TankPlayer.TankPlayerReference player);

		public ILeaderboardParticipant[] topParticipants { get { return _topParticipants; } }

		protected override void Awake()
		{
			base.Awake();

			if (_leaderboards == null)
			{
				_leaderboards = new List<Leaderboard>();
			}
			_leaderboards.Add(this);

			_topParticipants = new ILeaderboardParticipant[maxLeaderboardSize];

			_participants = new List<ILeaderboardParticipant>();
		}
		protected virtual void LateUpdate()
		{
			// Only the server renumbers. Rank becomes the list position, so an entry that
			// UpdateLeaderboardParticipantRank moved gets its new rank here.
			if (NetworkTransportManager.instance.isServer)
			{
				for (int i = 0; i < _participants.Count; i++)
				{
					_participants[i].rank = i;
				}
			}
		}
		protected virtual void OnDestroy()
		{
			if (_leaderboards != null)
			{
				// Drops the shared registry as a whole, so leaderboards reports 0 until a later
				// Awake creates a new list.
				_leaderboards = null;
			}
		}

		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{

		}
		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			
		}

		protected void AddLeaderboardParticipant(ILeaderboardParticipant participant)
		{
			// Starts at the bottom. The sort step below moves only the list entry, so rank keeps
			// this tail value until the next server LateUpdate.
			participant.rank = _participants.Count;
			_participants.Add(participant);

			UpdateLeaderboardParticipantRank(participant);

			if (participant.rank == (_participants.Count - 1))
			{
				RefreshTopRankedParticipants();
			}
		}
		protected void RemoveLeaderboardParticipant(ILeaderboardParticipant participant)
		{
			// Linear search, because ranks may be stale until LateUpdate; a participant that is not
			// present is not removed.
			var index = _participants.IndexOf(participant);
			if (index < 0 ||
				index >= _participants.Count)
			{
				return;
			}

			_participants.RemoveAt(index);
			for (int i = index; i < _participants.Count; i++)
			{
				_participants[i].rank = i;
			}

			RefreshTopRankedParticipants();
		}
		protected void UpdateLeaderboardParticipantRank(ILeaderboardParticipant participant)
		{
			var index = _participants.IndexOf(participant);
			if (index < 0)
			{
				Debug.Log("Participant Not Found In Leaderboard: " + participant.name);
				return;
			}

			// Moves up past entries it beats, shifting each one down. A compare of 0 stops the
			// walk, so tied entries keep their order. Example: with scores 5,3,3,1, if the last
			// rises to 4 it passes both 3s and stops under 5, giving 5,4,3,3.
			while (index > 0 && CompareParticipants(participant, _participants[index - 1]) < 0)
			{
				_participants[index] = _participants[index - 1];
				index--;
			}
			while (index < (_participants.Count - 1) && CompareParticipants(participant, _participants[index + 1]) > 0)
			{
				_participants[index] = _participants[index + 1];
				index++;
			}

			_participants[index] = participant;

			RefreshTopRankedParticipants();
		}

		/// <summary>
		/// Copies the first ten list entries. With three participants, slots 0-2 are filled and
		/// slots 3-9 are set to null.
		/// </summary>
		protected void RefreshTopRankedParticipants()
		{
			for (int i = 0; i < _topParticipants.Length; i++)
			{
				if (i < _participants.Count)
				{
					_topParticipants[i] = _participants[i];
				}
				else
				{
					_topParticipants[i] = null;
				}
			}
		}

		protected void OnParticipantDataCreatedClient(ILeaderboardParticipant participant)
		{
			if (participant.rank < _topParticipants.Length)
			{
				_topParticipants[participant.rank] = participant;
			}
		}
		protected void OnParticipantDataDestroyedClient(ILeaderboardParticipant participant)
		{
			if (participant.rank < _topParticipants.Length &&
				_topParticipants[participant.rank] == participant)
			{
				_topParticipants[participant.rank] = null;
			}
		}
		protected void OnParticipantRankUpdatedClient(ILeaderboardParticipant participant, int oldRank)
		{
			// Clears the old slot only if it still holds this participant, since another may
			// already have moved in. Example: a move from rank 2 to rank 12 clears slot 2 and
			// places nothing.
			if (oldRank < _topParticipants.Length &&
				_topParticipants[oldRank] == participant)
			{
				_topParticipants[oldRank] = null;
			}

			if (participant.rank < _topParticipants.Length)
			{
				_topParticipants[participant.rank] = participant;
			}
		}

		/// <summary>
		/// A negative result means participant0 ranks ahead: higher score first, then more stars.
		/// For example, scores 7 and 5 give -1.
		/// </summary>
		protected int CompareParticipants(ILeaderboardParticipant participant0, ILeaderboardParticipant participant1)
		{
			if (participant0.score > participant1.score)
			{
				return -1;
			}
			if (participant0.score < participant1.score)
			{
				return 1;
			}

			if (participant0.stars > participant1.stars)
			{
				return -1;
			}
			if (participant0.stars < participant1.stars)
			{
				return 1;
			}
			return 0;
		}
	}
}
