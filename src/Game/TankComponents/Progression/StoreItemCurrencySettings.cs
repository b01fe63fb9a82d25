/*
 * Currency bundle definitions are kept as ScriptableObject assets and looked up by asset name or
 * load index. All assets of this type in Resources are loaded once into a shared lazy cache on the
 * first static access. Store maps each backend item id to one of these through Get(string).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.TankComponents.Progression
{
    [CreateAssetMenu(fileName = "StoreItemCurrencySettings", menuName = "Tank/Store Item Currency Settings")]
    public class StoreItemCurrencySettings : ScriptableObject
    {
        /// <summary>
        /// Built on first use by any static member and never rebuilt afterwards.
        /// </summary>
        private static Statics _statics;

        /// <summary>
        /// Returns how many assets were loaded, which is the exclusive upper bound for Get(int).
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

        public static StoreItemCurrencySettings Get(int index)
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }

            return _statics.currencySettings[index];
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown name throws KeyNotFoundException rather than
        /// returning null as StarterPackSettings.Get(string) does.
        /// </summary>
        public static StoreItemCurrencySettings Get(string name)
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }

            return _statics.organizedCurrencySettings[name];
        }

        private class Statics
        {
            public StoreItemCurrencySettings[] currencySettings;
            public Dictionary<string, StoreItemCurrencySettings> organizedCurrencySettings;

            /// <summary>
            /// Loads from every Resources folder; two assets with the same name make Dictionary.Add
            /// throw here.
            /// </summary>
            public Statics()
            {
                currencySettings = Resources.LoadAll<StoreItemCurrencySettings>("");
                organizedCurrencySettings = new Dictionary<string, StoreItemCurrencySettings>(currencySettings.Length);
                for (int i = 0; i < currencySettings.Length; i++)
                {
                    organizedCurrencySettings.Add(currencySettings[i].name, currencySettings[i]);
                }
            }
        }
    }
}
