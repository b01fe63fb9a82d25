/*
 * Keeps the list of unopened engrams. A refresh rebuilds it from the backend's JSON list of names,
 * local drops append to it, and an open result empties it and passes the result to listeners.
 */
using System;
using System.Collections.Generic;
using BackendPlatform.Client;
using BackendPlatform.ClientModels;

using Debug = UnityEngine.Debug;

namespace Game.Drops {
	public class EngramInventory {
		#region Public Constants
		public const string unopenedPickupsKey = "UnopenedPickups";
		#endregion

		#region Public Events
		public Action onBeginOpenEngrams;
		public Action onOpenEngramsFailed;
		public Action<OpenEngramsResult> onOpenEngrams;
		public Action onEngramsRefreshed;
		#endregion

		#region Protected Variables
		protected List<Engram> _engrams;
		#endregion

		#region Public Properties
		public int engrams { get { return _engrams.Count; } }
		#endregion

		#region Public
		public EngramInventory() {
			_engrams = new List<Engram>();
		}

		public Engram GetEngram(int index) {
			if (index < 0 || index >= _engrams.Count) return null;
			return _engrams[index];
		}

		public void RefreshEngrams(Dictionary<string, string> playerData) {
			// The list is cleared first, so a missing key or null JSON leaves no engrams, and
			// listeners are still notified.
			_engrams.Clear();

			if (playerData.TryGetValue(unopenedPickupsKey, out string unopenedPickupsJSON)) {
				List<string> unopenedPickups = BackendClientAPI.DeserializeObject<List<string>>(unopenedPickupsJSON);

				if (unopenedPickups != null) {
					for (int i = 0; i < unopenedPickups.Count; i++) {
						// A name with no matching asset adds a null entry.
						_engrams.Add(Drop<Engram>.Get(unopenedPickups[i]));
					}
				}
			}

			if (onEngramsRefreshed != null) onEngramsRefreshed();
		}

		public void OnEngramDropped(Engram engram) {
			// Raises no event, unlike the other changes.
			_engrams.Add(engram);
		}

		public void OnEngramsOpened(OpenEngramsResult result) {
			// Opening consumes every held engram, whatever the result lists.
			_engrams.Clear();

			for (int i = 0; i < result.items.Count; i++) {
				Debug.Log("Opened Engram: ");

				Debug.Log("Coins: " + result.items[i].coins);

				for (int j = 0; j < result.items[i].tanks.Count; j++) {
					Debug.Log($"{result.items[i].tanks[j].tank.name}: {result.items[i].tanks[j].amount}");
				}
			}

			if (onOpenEngrams != null) onOpenEngrams(result);
		}
		#endregion
	}
}
