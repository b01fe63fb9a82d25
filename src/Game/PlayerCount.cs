/*
 * Shares the player and team counts through static properties. On the authority, Update compares
 * the counts from TankPlayer and TankPlayerTeam every frame and queues a SetPlayers or SetTeams
 * message only when a value has changed. Other peers take the values from those messages and from
 * the full state snapshot. Because the properties are static, whichever instance wrote last sets
 * the value that every reader sees.
 */
using UnityEngine;
using Utilities.Networking;
using Game.Messages;

namespace Game
{
	public class PlayerCount : NetworkWorldAlwaysVisibleMonoBehaviour
	{
		protected void Start ()
		{
			// Both handlers are bound to this object's network id. Update dereferences them, so
			// they must exist before the first Update, which Unity guarantees by running Start
			// first.
			_setPlayersMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetPlayers> (id, OnSetPlayersMessageReceived);
			_setTeamsMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetTeams> (id, OnSetTeamsMessageReceived);
		}
		protected void Update ()
		{
			// Caching the last value sent means a message goes out only on change; for example,
			// going from 5 to 6 players queues one SetPlayers message.
			if (id.localAuthority)
			{
				if (players != TankPlayer.playerCount)
				{
					players = TankPlayer.playerCount;
					_setPlayersMessageHandler.QueueMessage ().players = players;
				}
				if (teams != TankPlayerTeam.teamCount)
				{
					teams = TankPlayerTeam.teamCount;
					_setTeamsMessageHandler.QueueMessage ().teams = teams;
				}
			}
		}
		protected override void SerializeNetworkState (BitWriter writer, NetworkTransportConnection connection)
		{
			// The field widths are sized to hold 100 and 64. DeserializeNetworkState must read the
			// same widths in the same order, players first.
			writer.Write (players, BitUtilities.GetBitsForValue (100), false);
			writer.Write (teams, BitUtilities.GetBitsForValue (64), false);
		}
		protected override void DeserializeNetworkState (BitReader reader, float messageDelay)
		{
			players = reader.ReadInt (BitUtilities.GetBitsForValue (100), false);
			teams = reader.ReadInt (BitUtilities.GetBitsForValue (64), false);
		}
		/// <summary>
		/// The delay argument is ignored; the latest value simply replaces the old one.
		/// </summary>
		protected void OnSetPlayersMessageReceived (SetPlayers message, float timeSinceMessageReceived)
		{
			players = message.players;
		}
		protected void OnSetTeamsMessageReceived (SetTeams message, float timeSinceMessageReceived)
		{
			teams = message.teams;
		}

		public static int players { get; protected set; }
		public static int teams { get; protected set; }

		protected NetworkWorldIdMessageHandlerDelayed<SetPlayers> _setPlayersMessageHandler = null;
		protected NetworkWorldIdMessageHandlerDelayed<SetTeams> _setTeamsMessageHandler = null;
	}
}
