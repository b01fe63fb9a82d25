/*
 * Server settings held in one static instance, which the static constructor creates with default
 * values. A typed overload sets only the three gameplay numbers. The dictionary overload reads
 * every key from title-data strings, uses the default for any missing key, and also picks the map.
 * Only maxPlayers, maxTeams and respawnDelay are sent to clients, in a fixed order.
 */
using System;
using System.Collections.Generic;
using Utilities.Networking;
using BackendPlatform.Client;
using BackendPlatform.Server;
using Utilities;

namespace Game
{
	public class TankPartyServerVars : NetworkTransportManagerServerVars
	{
		public const string maxPlayersKey = "maxPlayers";
		public const string maxTeamsKey = "maxTeams";
		public const string respawnDelayKey = "respawnDelay";
		public const string scriptPasswordKey = "scriptPassword";
		public const string engramDropRateKey = "Engrams";
		public const string mapsKey = "maps";
		public const int defaultMaxPlayers = 80;
		public const int defaultMaxTeams = 80;
		public const float defaultRespawnDelay = 30f;
		public const int defaultEngramDropRate = 200;
		public const string defaultMap = "Map_02";
		public static TankPartyServerVars vars { get; protected set; }
		static TankPartyServerVars ()
		{
			vars = new TankPartyServerVars ();
		}

		/// <summary>
		/// This overload leaves scriptPassword, engramDropRate and map as they were.
		/// </summary>
		public static void InitializeServerVars (int maxPlayers = defaultMaxPlayers, int maxTeams = defaultMaxTeams, float respawnDelay = defaultRespawnDelay)
		{
			vars.maxPlayers = maxPlayers;
			vars.maxTeams = maxTeams;
			vars.respawnDelay = respawnDelay;
		}

		/// <summary>
		/// A missing key falls back to its default, but a value that is present and malformed makes
		/// int.Parse or float.Parse throw rather than fall back.
		/// </summary>
		public static void InitializeServerVars (Dictionary<string, string> data)
		{
			string mp;
			if (data.TryGetValue (maxPlayersKey, out mp))
				vars.maxPlayers = int.Parse (mp);
			else
				vars.maxPlayers = defaultMaxPlayers;

			string mt;
			if (data.TryGetValue (maxTeamsKey, out mt))
				vars.maxTeams = int.Parse (mt);
			else
				vars.maxTeams = defaultMaxTeams;

			string rd;
			if (data.TryGetValue (respawnDelayKey, out rd))
				vars.respawnDelay = float.Parse (rd);
			else
				vars.respawnDelay = defaultRespawnDelay;

			string password;
			if (data.TryGetValue (scriptPasswordKey, out password))
				vars.scriptPassword = password;
			else
				vars.scriptPassword = string.Empty;

			string dropRate;
			if (data.TryGetValue (engramDropRateKey, out dropRate))
			{
				// This value is itself a serialized object; its CurrencyDropRate entry goes
				// through Convert.ToInt32, so a stored 150 becomes 150, and a missing entry gives
				// 200.
				var dict = BackendClientAPI.DeserializeObject<Dictionary<string, object>> (dropRate);
				object d;
				if (dict.TryGetValue ("CurrencyDropRate", out d))
					vars.engramDropRate = Convert.ToInt32 (d);
				else
					vars.engramDropRate = defaultEngramDropRate;
			}
			else
				vars.engramDropRate = defaultEngramDropRate;

			string mapList;
			if (data.TryGetValue (mapsKey, out mapList))
			{
				var list = BackendClientAPI.DeserializeObject<List<string>> (mapList);
				// Range excludes its upper bound, so for a list of three names the index is 0, 1
				// or 2, each possible. A null or empty list falls back to the default map.
				if (list != null && list.Count > 0)
					vars.map = list [UnityEngine.Random.Range (0, list.Count)];
				else
					vars.map = defaultMap;
			}
			else
				vars.map = defaultMap;
		}

		public int maxPlayers { get; protected set; }
		public int maxTeams { get; protected set; }
		public float respawnDelay { get; protected set; }
		public string scriptPassword { get; protected set; }
		public int engramDropRate { get; protected set; }
		public string map { get; protected set; }

		/// <summary>
		/// The map is not set here, so it stays null until the dictionary overload runs.
		/// </summary>
		private TankPartyServerVars ()
		{
			maxPlayers = defaultMaxPlayers;
			maxTeams = defaultMaxTeams;
			respawnDelay = defaultRespawnDelay;
			engramDropRate = defaultEngramDropRate;
			scriptPassword = string.Empty;
		}
		/// <summary>
		/// The write order must match DeserializeVars exactly: maxPlayers, maxTeams, then
		/// respawnDelay.
		/// </summary>
		public override void SerializeVars (BitWriter writer)
		{
			writer.Write (maxPlayers);
			writer.Write (maxTeams);
			writer.Write (respawnDelay);
		}
		public override void DeserializeVars (BitReader reader)
		{
			maxPlayers = reader.ReadInt ();
			maxTeams = reader.ReadInt ();
			respawnDelay = reader.ReadFloat ();
		}
	}
}
