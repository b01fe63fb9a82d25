/*
 * Starter pack definitions are kept as ScriptableObject assets and found at runtime by asset name.
 * Every static member builds one shared Statics cache on first use, so no setup call is needed.
 * The cache loads every asset of this type found in Resources and indexes it both by load order
 * and by asset name. Store uses Contains to pick starter pack ids out of the player's inventory,
 * and uses Get(string) to attach settings to each pack it builds.
 */
using Game.Drops;
using System.Collections.Generic;
using UnityEngine;

namespace Game.TankComponents.Progression
{
    [CreateAssetMenu(fileName = "StarterPackSettings", menuName = "Tank/Starter Pack Settings")]
    public class StarterPackSettings : ScriptableObject
    {
        /// <summary>
        /// Null until the first static access, then filled once and reused, so assets added later
        /// are not picked up.
        /// </summary>
        private static Statics _statics;

        /// <summary>
        /// Gives the number of loaded assets, not a settings object, and is the upper bound for
        /// Get(int).
        /// </summary>
        public static int settings
        {
            get
            {
                if (_statics == null)
                {
                    _statics = new Statics();
                }

                return _statics.currencySettings.Length;
            }
        }

        public string displayName;
        public Sprite image;
        public Chest chest;

        /// <summary>
        /// The index must be in 0..settings-1; any other value throws from the array access.
        /// </summary>
        public static StarterPackSettings Get(int index)
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }

            return _statics.currencySettings[index];
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public static StarterPackSettings Get(string name)
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }

            if (!_statics.organizedCurrencySettings.TryGetValue(name, out StarterPackSettings settings))
            {
                return null;
            }

            return settings;
        }

        public static bool Contains(string name)
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }

            return _statics.organizedCurrencySettings.ContainsKey(name);
        }

        private class Statics
        {
            public StarterPackSettings[] currencySettings;
            public Dictionary<string, StarterPackSettings> organizedCurrencySettings;

            /// <summary>
            /// Dictionary.Add throws if two loaded assets share a name, so asset names must be
            /// unique.
            /// </summary>
            public Statics()
            {
                currencySettings = Resources.LoadAll<StarterPackSettings>("");
                organizedCurrencySettings = new Dictionary<string, StarterPackSettings>(currencySettings.Length);
                for (int i = 0; i < currencySettings.Length; i++)
                {
                    organizedCurrencySettings.Add(currencySettings[i].name, currencySettings[i]);
                }
            }
        }
    }
}
