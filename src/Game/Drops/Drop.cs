/*
 * Generic base for drop assets that, on the first lookup, loads every asset of type T from
 * Resources and indexes them by name, with one key per TankTier for tiered types. Name lookups
 * return the asset and its tier. Write and Read pack a tier and an asset index into bits, and the
 * localization members supply a display name with a fallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Diagnostics;
using Assert = UnityEngine.Assertions.Assert;

using Debug = UnityEngine.Debug;
using Game.TankComponents.Settings;

namespace Game.Drops {
	public abstract class Drop<T> : ScriptableObject, ILocalizedObject where T : Drop<T> {
		#region Static Variables
		/// <summary>
		/// Shared per closed type T, so chests and engrams each get their own index; it is built
		/// lazily by whichever static method runs first.
		/// </summary>
		private static Statics _statics;
		#endregion

		#region Public Variables
		public Sprite icon;
		public string displayName;
		public string description;
		public InGameDrop inGameDrop;

		public float hoursToUnlock;
		#endregion

		#region Abstract Methods
		protected abstract bool tiered { get; }
		#endregion

		#region Drop Methods
		public static T Get(string name) {
			if(_statics == null) {
				_statics = new Statics();
			}

			if(!_statics.dropInfo.TryGetValue(name, out DropInfo info)) {
				return null;
			}

			return info.drop;
		}

		public static T Get(string name, out TankTier tier) {
			if(_statics == null) {
				_statics = new Statics();
			}

			if(!_statics.dropInfo.TryGetValue(name, out DropInfo info)) {
				tier = TankTier.Tier0;
				return null;
			}

			tier = info.tier;

			return info.drop;
		}

		public static void Write(BitWriter writer, T drop, TankTier tier) {
			if(_statics == null) {
				_statics = new Statics();
			}

			// Bit widths come from the tier count and the asset count, so reader and writer must
			// load the same assets in the same order.
			writer.Write((int) tier, BitUtilities.GetBitsForValue(_statics.tiers), false);
			writer.Write(Array.IndexOf(_statics.drops, drop), BitUtilities.GetBitsForValue(_statics.drops.Length), false);
		}

		public static T Read(BitReader reader, out TankTier tier) {
			if(_statics == null) {
				_statics = new Statics();
			}

			// Reads in the same order Write wrote: the tier first, then the asset index.
			tier = (TankTier) reader.ReadInt(BitUtilities.GetBitsForValue(_statics.tiers), false);

			return _statics.drops[reader.ReadInt(BitUtilities.GetBitsForValue(_statics.drops.Length), false)];
		}
		#endregion

		#region ILocalizedObject
		public string localizedDisplayName {
			get {
				string term = Localization.instance[this.name + "_DisplayName"];
				// Falls back to the serialized display name when the localized term is empty.
				return string.IsNullOrEmpty(term) ? displayName : term;
			}
		}

		public void LogTerms(Dictionary<string, string> terms) {
			AddTermKey(terms, this.name + "_DisplayName", this.displayName);
		}

		#region Protected
		protected void AddTermKey(Dictionary<string, string> terms, string key, string text) {
			if (string.IsNullOrEmpty(key)) {
				Debug.LogWarning("Empty key on object " + this.name);
				return;
			}

			// A repeated key keeps its first text; a warning is logged only when the texts differ.
			if (terms.ContainsKey(key)) {
				if (terms[key] != text) Debug.LogWarning("Duplicate key on object " + this.name + ": " + key);
			}
			else {
				terms.Add(key, text);
			}
		}

		private class Statics {
			public T[] drops;
			public Dictionary<string, DropInfo> dropInfo;
			public int tiers;

			public Statics() {
				drops = Resources.LoadAll<T>("");
				dropInfo = new Dictionary<string, DropInfo>(drops.Length);

				string[] tierNames = Enum.GetNames(typeof(TankTier));
				tiers = tierNames.Length;

				for (int i = 0; i < drops.Length; i++) {
					if (!drops[i].tiered) {
						dropInfo.Add(drops[i].name, new DropInfo(drops[i], TankTier.Tier0));
						continue;
					}
					else {
						// A tiered asset gets a key for each TankTier name, such as the asset name
						// plus "_Tier0" for Tier0, with the tier taken from the name's position.
						// Dictionary.Add throws on a repeated key.
						for (int t = 0; t < tierNames.Length; t++) {
							dropInfo.Add(drops[i].name + "_" + tierNames[t], new DropInfo(drops[i], (TankTier) t));
						}
					}
				}
			}
		}

		private class DropInfo {
			#region Drop Variables
			public T drop;
			public TankTier tier;
			#endregion

			#region Public
			public DropInfo(T drop, TankTier tier) {
				this.drop = drop;
				this.tier = tier;
			}

			#endregion
		}
		#endregion
		#endregion
	}
}
