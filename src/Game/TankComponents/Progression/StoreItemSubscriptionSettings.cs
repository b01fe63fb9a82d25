/*
 * Subscription definitions are kept as ScriptableObject assets and looked up by asset name or load
 * index. On the first static access, every asset of this type in Resources is loaded into one
 * shared cache, indexed both ways. Store turns each subscription item id into its settings through
 * Get(string).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.TankComponents.Progression
{
    [CreateAssetMenu(fileName = "StoreItemSubscriptionSettings", menuName = "Tank/Store Item Subscription Settings")]
    public class StoreItemSubscriptionSettings : ScriptableObject
    {
        /// <summary>
        /// Filled once by whichever static member is called first and reused from then on.
        /// </summary>
        private static Statics _statics;

        /// <summary>
        /// Gives the count of loaded assets, which bounds the index passed to Get(int).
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

        public static StoreItemSubscriptionSettings Get(int index)
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }

            return _statics.currencySettings[index];
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a name with no asset.
        /// </summary>
        public static StoreItemSubscriptionSettings Get(string name)
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }

            return _statics.organizedCurrencySettings[name];
        }

        private class Statics
        {
            public StoreItemSubscriptionSettings[] currencySettings;
            public Dictionary<string, StoreItemSubscriptionSettings> organizedCurrencySettings;

            /// <summary>
            /// Duplicate asset names make Dictionary.Add throw while the cache is built.
            /// </summary>
            public Statics()
            {
                currencySettings = Resources.LoadAll<StoreItemSubscriptionSettings>("");
                organizedCurrencySettings = new Dictionary<string, StoreItemSubscriptionSettings>(currencySettings.Length);
                for (int i = 0; i < currencySettings.Length; i++)
                {
                    organizedCurrencySettings.Add(currencySettings[i].name, currencySettings[i]);
                }
            }
        }
    }
}
