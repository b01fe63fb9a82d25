/*
 * Defines the ScriptableObject assets that configure tanks and their parts, plus static registries
 * built from every asset of a type found under Resources. NPCTank and Tank each load their assets
 * lazily on first static access, record each asset's array position, and write a network reference
 * as that position plus one in a bit width derived from the array length, with zero meaning null.
 * Both ends must therefore load the same assets in the same order. Tank also derives stats, weapon
 * collection, ability and ignored buffs from a level and an upgrade count, and groups its enabled
 * tanks into per-tier collections sorted by rarity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.TankComponents.Progression;

namespace Game.TankComponents.Settings
{
	[CreateAssetMenu(fileName = "NPCTankSettings", menuName = "Tank/NPC Tank Settings")]
	public class NPCTank : ScriptableObject, ILocalizedObject
	{
		#region Settings

		[Header("Basic")]
		public WeaponCollection weaponCollection;
		public Stats stats;
		public int droppedResources;
		public float targetDetectionRadius;
		public float targetDisengageDistance;
		public float desiredTargetDistance;
		public float projectileVelocity;

		[Header("Cosmetic")]
		public Material tankSkin;

		[Header("UI")]
		public LocalizedString displayName;
		public Sprite icon;
		public int stars;

		#endregion

		#region Statics

		/// <summary>
		/// Built on first use by any static member and shared by every NPCTank.
		/// </summary>
		private static Statics _statics;
		/// <summary>
		/// Position in the loaded array, assigned by Statics and used as the network identifier.
		/// </summary>
		private int _index;

		public static NPCTank[] tanks
		{
			get
			{
				if (_statics == null) _statics = new Statics();
				return _statics.tanks;
			}
		}

        /// <summary>
        /// Writes index + 1 so that 0 can stand for null; the width comes from the array length, so
        /// sender and receiver must have loaded the same asset set.
        /// </summary>
        public static void WriteTankSettings(BitWriter writer, NPCTank settings)
        {
            if (_statics == null) _statics = new Statics();
            if (settings == null)
            {
                writer.Write(0, BitUtilities.GetBitsForValue(_statics.tanks.Length), false);
                return;
            }
            writer.Write(settings._index + 1, BitUtilities.GetBitsForValue(_statics.tanks.Length), false);
        }

        public static NPCTank ReadTankSettings(BitReader reader)
        {
            if (_statics == null) _statics = new Statics();
            // Subtracting one undoes the writer's offset, so a read 0 becomes -1 and maps to null.
            int settingsIndex = reader.ReadInt(BitUtilities.GetBitsForValue(_statics.tanks.Length), false) - 1;
            if (settingsIndex < 0)
                return null;
            return _statics.tanks[settingsIndex];
        }

		private class Statics
		{
			public NPCTank[] tanks;

			public Statics()
			{
				// Loads every NPCTank asset in any Resources folder; the resulting order defines
				// the indices sent over the network.
				tanks = Resources.LoadAll<NPCTank>("");
				for (int i = 0; i < tanks.Length; i++)
				{
					tanks[i]._index = i;
				}
			}
		}

		#endregion

		#region AI Settings

		[Header("AI")]
		public FloatRange idleMovementInterval = new FloatRange(1.5f, 2.5f);
		public FloatRange idleTurretRotationInterval = new FloatRange(1f, 1.5f);
		public FloatRange idleTurretRotationRange = new FloatRange(40f, 180f);
		public float idleTurretRotationSpeed = 360f;
		public FloatRange desiredTargetOffsetInterval = new FloatRange(.25f, .5f);
		public FloatRange desiredTargetOffsetRadius = new FloatRange(1f, 2f);

		#endregion

		/// <summary>
		/// Adds the display name's localization terms to the shared dictionary.
		/// </summary>
		public void LogTerms(Dictionary<string, string> terms)
		{
			displayName.LogTerms(terms);
		}
	}
	[CreateAssetMenu(fileName = "Acceleration", menuName = "Tank/Acceleration")]
    public class Acceleration : ScriptableObject
    {
        public float timeToMaxVelocity;
        public float timeToZeroVelocity;
        public float accelerationExponent;
        public float decelerationExponent;
    }

    [CreateAssetMenu(fileName = "LevelSettings", menuName = "Tank/Level Settings")]
    public class Level : ScriptableObject
    {
        /// <summary>
        /// Base stats for this level, which Tank.SetStats copies before adding upgrade increments.
        /// </summary>
        [Header("Stats")]
        public Stats stats;

        /// <summary>
        /// Weapon choices for this level; Tank.GetWeaponCollection picks one by upgrade index and
        /// falls back to index 0, so the array needs at least one entry.
        /// </summary>
        [Space]
        [Header("Weapon Collections")]
        public WeaponCollection[] collections;
    }

    [CreateAssetMenu(fileName = "LevelProgressionSettings", menuName = "Tank/Level Progression")]
    public class LevelProgression : ScriptableObject
    {
        public LevelProgressionTemplate template;
        /// <summary>
        /// Indexed by the level GetCurrentLevel returns, so it needs at least as many entries as
        /// the template's levelCosts.
        /// </summary>
        public Level[] levels;
    }

    [CreateAssetMenu(fileName = "LevelProgressionTemplate", menuName = "Tank/Level Progression Template")]
    public class LevelProgressionTemplate : ScriptableObject
    {
        /// <summary>
        /// Ascending resource thresholds per level, read by Tank.GetCurrentLevel, which treats
        /// index 0 as the base level.
        /// </summary>
        public int[] levelCosts;
    }

    [CreateAssetMenu(fileName = "MovementParticleSettings", menuName = "Tank/Movement Particles")]
    public class MovementParticles : ScriptableObject
    {
        public ParticleSystem particleSystem;
    }

    [CreateAssetMenu(fileName = "MovementTrailSettings", menuName = "Tank/Trails")]
    public class MovementTrails : ScriptableObject
    {
        public TrailRenderer trailRenderer;
    }

    [CreateAssetMenu(fileName = "Stats", menuName = "Tank/Stats")]
    public class Stats : ScriptableObject
    {
        /// <summary>
        /// Runtime stat values copied by Tank.SetStats; the fields below only drive display.
        /// </summary>
        public Game.TankComponents.Stats stats;

        [Space]
        [Header("Display Settings")]
	    public string description;     
	    public int healthBars;
	    public int speedBars;
	}

    [CreateAssetMenu(fileName = "TankSettings", menuName = "Tank/Tank Settings")]
    public class Tank : ScriptableObject, ILocalizedObject
    {
        [Header("Progression")]
        public UpgradeProgression upgradeProgression;
        public LevelProgression levelProgression;
        public TankAbility abilityPrefab;

        [Space]
        [Header("Cosmetic")]
        public Material tankSkin;
	    public Effect[] muzzleFlashes;
	    public bool muzzleFlashPerProjectile;
	    
	    [Space]
        [Header("UI")]
        public Sprite tankImage;
        public string displayName;
        [TextArea]
	    public string description;
        /// <summary>
        /// Looks up name + "_Description" in the localization singleton and falls back to the raw
        /// description when the result is null or empty.
        /// </summary>
        public string localizedDescription
        {
	        get
	        {
		        string title = SingletonScriptableObject<Localization>.instance[name + "_Description"];
		        if (string.IsNullOrEmpty(title) == false)
			        return title;
		        return description;
	        }
        }

        [Space]
        [Header("Drop Settings")]
        public TankTier tier;
	    public TankRarity rarity;
	    
	    [Header("Extra")]
	    public bool disabled;

        /// <summary>
        /// Returns the highest level whose cost is at most resources, starting the scan at index 1
        /// since level 0 needs nothing: with costs [0, 100, 250], 120 gives level 1, and 250 or
        /// more gives the last level, 2.
        /// </summary>
        public int GetCurrentLevel(int resources)
        {
	        int level = levelProgression.template.levelCosts.Length - 1;
	        for (int i = 1; i < levelProgression.template.levelCosts.Length; i++)
	        {
		        if (levelProgression.template.levelCosts[i] > resources)
		        {
			        level = i - 1;
			        break;
		        }
	        }
	        return level;
        }

        [NonSerialized] private Game.TankComponents.Stats _stats;
        /// <summary>
        /// Fills the caller's stats object: copies the level's base stats, then adds the increment
        /// of each of the first upgradeLevel upgrades whose levelIndex is at or below the current
        /// level, so an upgrade tied to a higher level stays dormant until that level is reached.
        /// </summary>
        public void SetStats(Game.TankComponents.Stats stats, int level, int upgradeLevel)
        {
	        stats.CopyFrom(levelProgression.levels[level].stats.stats);
	        if (upgradeProgression == null || upgradeProgression.upgrades == null)
		        return;
	        for (int i = 0; i < upgradeProgression.upgrades.Length; i++)
	        {
		        if (i >= upgradeLevel)
			        break;
		        // Upgrades left at the default levelIndex of -1 apply at every level.
		        if (upgradeProgression.upgrades[i].levelIndex <= level)
			        stats.Add(upgradeProgression.upgrades[i].statsIncrement);
	        }
        }

        /// <summary>
        /// Takes the largest weaponCollectionIndex among applied upgrades, starting from 0, then
        /// clamps it to the level's last collection: upgrades giving 1 and 3 on a level with two
        /// collections select index 1.
        /// </summary>
        public WeaponCollection GetWeaponCollection(int level, int upgradeLevel)
        {
	        if (upgradeProgression == null || upgradeProgression.upgrades == null)
		        return levelProgression.levels[level].collections[0];
	        int collectionIndex = 0;
	        for (int i = 0; i < upgradeProgression.upgrades.Length; i++)
	        {
		        if (i >= upgradeLevel)
			        break;
		        if (upgradeProgression.upgrades[i].levelIndex <= level)
			        collectionIndex = Mathf.Max(upgradeProgression.upgrades[i].weaponCollectionIndex, collectionIndex);
	        }
	        collectionIndex = Mathf.Min(collectionIndex, levelProgression.levels[level].collections.Length - 1);
	        return levelProgression.levels[level].collections[collectionIndex];
        }

        /// <summary>
        /// Starts from the base ability and lets each of the first upgradeLevel upgrades that has a
        /// replacement override it, so the latest such upgrade wins; levelIndex is not checked
        /// here.
        /// </summary>
        public TankAbility GetAbility(int upgradeLevel)
        {
	        TankAbility abilityPrefab = this.abilityPrefab;
	        if (upgradeProgression == null || upgradeProgression.upgrades == null)
		        return abilityPrefab;
	        for (int i = 0; i < upgradeProgression.upgrades.Length; i++)
	        {
		        if (i >= upgradeLevel)
			        break;
		        if (upgradeProgression.upgrades[i].replacementAbility != null)
			        abilityPrefab = upgradeProgression.upgrades[i].replacementAbility;
	        }
	        return abilityPrefab;
        }

        /// <summary>
        /// Adds the ignored buffs of the first upgradeLevel upgrades to the caller's set regardless
        /// of level, keeping entries already present.
        /// </summary>
        public void AddIgnoredBuffs(HashSet<TankBuff> ignoredBuffs, int upgradeLevel)
        {
	        if (upgradeProgression == null || upgradeProgression.upgrades == null)
		        return;
	        for (int i = 0; i < upgradeProgression.upgrades.Length; i++)
	        {
		        if (i >= upgradeLevel)
			        break;
		        Upgrade upgradeSettings = upgradeProgression.upgrades[i];
		        if (upgradeSettings.ignoredBuffs != null)
		        {
			        for (int j = 0; j < upgradeSettings.ignoredBuffs.Length; j++)
			        {
				        var buff = upgradeSettings.ignoredBuffs[j];
				        if (ignoredBuffs.Contains(buff) == false)
					        ignoredBuffs.Add(buff);
			        }
		        }
	        }
        }

        // localization

        public void LogTerms(Dictionary<string, string> terms)
        {
	        // Registers the description under the same key that localizedDescription reads.
	        AddTermKey(terms, name + "_Description", description);
        }
        
        /// <summary>
        /// Adds key and text to the shared term table. An empty key is rejected, and a repeated key
        /// keeps its first text, with a warning only when the repeat carries different text.
        /// </summary>
        protected void AddTermKey(Dictionary<string, string> terms, string key, string text)
        {
	        if (string.IsNullOrEmpty(key))
	        {
		        Debug.LogWarning("Empty key on object " + name);
		        return;
	        }
	        if (terms.ContainsKey(key))
	        {
		        if (terms[key] != text)
			        Debug.LogWarning("Duplicate key on object " + name + ": " + key);
		        return;
	        }
	        terms.Add(key, text);
        }
        
        // statics

        private static Statics _statics;

        /// <summary>
        /// The selection persists across sessions as an index in PlayerPrefs; a stored index
        /// outside the loaded array, or none at all (-1), yields null.
        /// </summary>
        public static Tank selectedSettings
        {
            get
            {
                if (_statics == null)
                    _statics = new Statics();
                int selectedTankIndex = PlayerPrefs.GetInt(selectedTankSettingsPreference, -1);
                if (selectedTankIndex < 0 || selectedTankIndex >= _statics.tanks.Length)
                    return null;
                return _statics.tanks[selectedTankIndex];
            }
            set
            {
                if (_statics == null)
                    _statics = new Statics();
                // Assigning null does nothing: the stored index is kept and no event fires.
                if (value != null)
                {
                    PlayerPrefs.SetInt(selectedTankSettingsPreference, value._index);
                    // Listeners run on every non-null assignment, even when the same tank is
                    // chosen again.
                    if (onSelectedTankChanged != null) onSelectedTankChanged(value);
                }
            }
        }

        public const string selectedTankSettingsPreference = "SelectedTankSettingsIndex";

        public static Action<Tank> onSelectedTankChanged;

        public static Tank[] tanks
        {
            get
            {
                if (_statics == null) _statics = new Statics();
                return _statics.tanks;
            }
        }

	    /// <summary>
	    /// Tanks whose disabled flag is false, in load order; enabledIndex is each tank's position
	    /// in this list.
	    /// </summary>
	    public static List<Tank> enabledTanks
	    {
		    get
		    {
			    if (_statics == null) _statics = new Statics();
			    return _statics.enabledTanks;
		    }
	    }

        /// <summary>
        /// Maps each asset name to its tank for lookup by name.
        /// </summary>
        public static Dictionary<string, Tank> sortedTanks
        {
            get
            {
                if (_statics == null) _statics = new Statics();
                return _statics.sortedTanks;
            }
        }

        /// <summary>
        /// One collection per TankTier value, in enum order, each holding only enabled tanks of
        /// that tier.
        /// </summary>
        public static TankTierCollection[] tiers
        {
	        get
	        {
		        if (_statics == null) _statics = new Statics();
		        return _statics.tiers;
	        }
        }

        /// <summary>
        /// Same index + 1 encoding as NPCTank, with 0 meaning null and the width taken from the
        /// full tanks array, disabled tanks included.
        /// </summary>
        public static void WriteTankSettings(BitWriter writer, Tank settings)
        {
            if (_statics == null) _statics = new Statics();
            if (settings == null)
            {
                writer.Write(0, BitUtilities.GetBitsForValue(_statics.tanks.Length), false);
                return;
            }
            writer.Write(settings._index + 1, BitUtilities.GetBitsForValue(_statics.tanks.Length), false);
        }

        public static Tank ReadTankSettings(BitReader reader)
        {
            if (_statics == null) _statics = new Statics();
            // Undoes the offset, so a read 0 becomes -1 and returns null.
            int settingsIndex = reader.ReadInt(BitUtilities.GetBitsForValue(_statics.tanks.Length), false) - 1;
            if (settingsIndex < 0)
                return null;
            return _statics.tanks[settingsIndex];
        }

        /// <summary>
        /// Position in the full tanks array, both persisted for the selection and sent over the
        /// network.
        /// </summary>
        private int _index;
	    private int _enabledIndex;
	    public int enabledIndex { get { return _enabledIndex; } }

        private class Statics
        {
	        public const string defaultTankSettingsName = "VariantSettings_StandardHeal";
	        public Tank[] tanks;
	        public List<Tank> enabledTanks;
            public TankTierCollection[] tiers;
	        public Dictionary<string, Tank> sortedTanks;
	        public int defaultTankIndex;

            public Statics()
            {
                // The order Resources.LoadAll returns fixes every index, so persisted selections
                // and network references depend on an unchanged asset set.
                tanks = Resources.LoadAll<Tank>("");
                sortedTanks = new Dictionary<string, Tank>();
                enabledTanks = new List<Tank>(tanks.Length);
                for (int i = 0; i < tanks.Length; i++)
                {
	                tanks[i]._index = i;
	                if (tanks[i].name == defaultTankSettingsName)
		                defaultTankIndex = i;
	                // Dictionary.Add throws on a repeated key, so two tank assets sharing a name
	                // stop the registry from building.
	                sortedTanks.Add(tanks[i].name, tanks[i]);
	                if (tanks[i].disabled == false)
	                {
		                tanks[i]._enabledIndex = enabledTanks.Count;
		                enabledTanks.Add(tanks[i]);
	                }
                }
                // Tier collections are built over the full array, and each filters out disabled
                // tanks itself.
                TankTier[] tierValues = Enum.GetValues(typeof(TankTier)) as TankTier[];
                tiers = new TankTierCollection[tierValues.Length];
                for (int i = 0; i < tiers.Length; i++)
	                tiers[i] = new TankTierCollection(tanks, tierValues[i]);
            }
        }
    }

	/// <summary>
	/// Subset of a tank array with a single rarity, in input order; it counts matches first so the
	/// array is allocated at exact size.
	/// </summary>
	public class TankRarityCollection
	{
		protected Tank[] _tanks;
		
		public TankRarity rarity { get; protected set; }
		
		public int tanks
		{
			get { return _tanks.Length; }
		}

		/// <summary>
		/// Unlike TankTierCollection, this indexer does no range check and throws on an
		/// out-of-range index.
		/// </summary>
		public Tank this[int index]
		{
			get { return _tanks[index]; }
		}

		public TankRarityCollection(Tank[] tanks, TankRarity rarity)
		{
			this.rarity = rarity;
			int count = 0;
			for (int i = 0; i < tanks.Length; i++)
			{
				if (tanks[i].rarity == rarity)
					count++;
			}
			_tanks = new Tank[count];
			int index = 0;
			for (int i = 0; i < tanks.Length; i++)
			{
				if (tanks[i].rarity == rarity)
				{
					_tanks[index] = tanks[i];
					index++;
				}
			}
		}
	}

    /// <summary>
    /// Enabled tanks of one tier, sorted by rarity and split again into one TankRarityCollection
    /// per rarity value; the class serves as its own comparer for the sort.
    /// </summary>
    public class TankTierCollection : IComparer<Tank>
    {
	    protected Tank[] _tanks;
		protected TankRarityCollection[] _rarityCollections;
		
	    public TankTier tier { get; protected set; }
	    
	    public int tanks
	    {
		    get { return _tanks.Length; }
	    }

	    /// <summary>
	    /// Returns null instead of throwing for an out-of-range index.
	    /// </summary>
	    public Tank this[int index]
	    {
		    get 
		    { 
			    if (index < 0 || index >= _tanks.Length)
				    return null;
			    return _tanks[index]; 
		    }
	    }
	    
	    public TankRarityCollection[] rarityCollections
	    {
		    get { return _rarityCollections; }
	    }
	    
	    /// <summary>
	    /// Returns the internal sorted array itself, so a caller that modifies it changes this
	    /// collection.
	    /// </summary>
	    public Tank[] tankList
	    {
		    get { return _tanks; }
	    }

	    public TankTierCollection(Tank[] tanks, TankTier tier)
	    {
		    this.tier = tier;
		    int count = 0;
		    for (int i = 0; i < tanks.Length; i++)
		    {
				if (tanks[i].tier == tier && tanks[i].disabled == false)
					count++;
		    }
		    _tanks = new Tank[count];
		    int index = 0;
		    for (int i = 0; i < tanks.Length; i++)
		    {
			    if (tanks[i].tier == tier && tanks[i].disabled == false)
			    {
				    _tanks[index] = tanks[i];
				    index++;
			    }
		    }
		    // Array.Sort is not stable, so tanks of equal rarity may not keep their load order.
		    System.Array.Sort(_tanks, this);

		    // Rarity collections are built from the filtered, sorted array, so they too hold only
		    // enabled tanks of this tier.
		    TankRarity[] rarityValues = Enum.GetValues(typeof(TankRarity)) as TankRarity[];
		    _rarityCollections = new TankRarityCollection[rarityValues.Length];
		    for (int i = 0; i < rarityValues.Length; i++)
		    {
			    _rarityCollections[i] = new TankRarityCollection(_tanks, rarityValues[i]);
		    }
	    }

	    /// <summary>
	    /// Orders by the rarity enum's numeric value, ascending.
	    /// </summary>
	    int IComparer<Tank>.Compare(Tank tank0, Tank tank1)
	    {
		    return ((int) tank0.rarity).CompareTo((int) tank1.rarity);
	    }
    }

	[CreateAssetMenu(fileName = "Treads", menuName = "Tank/Treads")]
    public class Treads : ScriptableObject
    {
        public AnimationCurve turningVelocityRatioCurve;
        public float maximumSlippageVelocityRatio;
        public float timeToZeroSlippageVelocity;
        public float slippageVelocityExponent;
    }

    [CreateAssetMenu(fileName = "TurnRadius", menuName = "Tank/Turn Radius")]
    public class TurnRadius : ScriptableObject
    {
        public AnimationCurve turnAngleMappingCurve;
        public float maximumSlippageVelocityRatio;
        public float timeToZeroSlippageVelocity;
        public float slippageVelocityExponent;
    }

    [CreateAssetMenu(fileName = "Upgrade", menuName = "Tank/Upgrade")]
    public class Upgrade : ScriptableObject, ILocalizedObject
    {
        /// <summary>
        /// Lowest level at which statsIncrement and weaponCollectionIndex apply; the default -1
        /// applies at every level.
        /// </summary>
        [Header("Level Settings")]
        public int levelIndex = -1;

        [Space]
        public Game.TankComponents.Stats statsIncrement;

        /// <summary>
        /// Collection index requested from the level's array; the default -1 never lifts the
        /// selection above 0 because GetWeaponCollection takes the maximum starting from 0.
        /// </summary>
        [Space]
        [Header("Weapon Collection")]
        public int weaponCollectionIndex = -1;

        /// <summary>
        /// When set, replaces the tank's ability for any upgrade count past this upgrade,
        /// regardless of levelIndex.
        /// </summary>
        [Space]
        [Header("Ability Replacement")]
        public TankAbility replacementAbility;

        /// <summary>
        /// Buffs added to the tank's ignored set once the upgrade count passes this upgrade.
        /// </summary>
        [Space]
        [Header("Ignored Buffs")]
        public TankBuff[] ignoredBuffs;

        [Header("Display")]
        public string description;
        /// <summary>
        /// Looks up the key derived from description and falls back to the raw description when
        /// nothing is found.
        /// </summary>
        public string localizedDescription
        {
	        get
	        {
		        string title = SingletonScriptableObject<Localization>.instance[GetLocalizationKey()];
		        if (string.IsNullOrEmpty(title))
			        return description;
		        return title;
	        }
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
	        AddTermKey(terms, GetLocalizationKey(), description);
        }

        /// <summary>
        /// Same term rule as in Tank: empty keys are rejected and repeated keys keep their first
        /// text.
        /// </summary>
        protected void AddTermKey(Dictionary<string, string> terms, string key, string text)
        {
	        if (string.IsNullOrEmpty(key))
	        {
		        Debug.LogWarning("Empty key on object " + name);
		        return;
	        }
	        if (terms.ContainsKey(key))
	        {
		        if (terms[key] != text)
			        Debug.LogWarning("Duplicate key on object " + name + ": " + key);
		        return;
	        }
	        terms.Add(key, text);
        }
        
        /// <summary>
        /// Builds the key by removing every plus sign, trimming, then turning each space into an
        /// underscore, so "+10 Armor" becomes "10_Armor"; descriptions that differ only in plus
        /// signs share a key.
        /// </summary>
        protected string GetLocalizationKey()
        {
	        return description.Replace("+", "").Trim().Replace(' ', '_');
        }
    }

    [CreateAssetMenu(fileName = "UpgradeProgression", menuName = "Tank/Upgrade Progression")]
    public class UpgradeProgression : ScriptableObject
    {
        public Upgrade[] upgrades;

        /// <summary>
        /// Built on first read and cached from then on, so later localization changes are not
        /// reflected in it.
        /// </summary>
        [NonSerialized] private List<string> _upgradeNames;
	    public List<string> upgradeNames
        {
	        get
	        {
		        if (_upgradeNames == null)
		        {
			        _upgradeNames = new List<string>(upgrades.Length);
			        for (int i = 0; i < upgrades.Length; i++)
				        _upgradeNames.Add(upgrades[i].localizedDescription);
		        }
		        return _upgradeNames;
	        }
        }
    }

    [CreateAssetMenu(fileName = "Weapon", menuName = "Tank/Weapon")]
    public class Weapon : ScriptableObject
    {
        [Header("Basic Settings")]
        public TankSpawnedItem projectilePrefab;
        public WeaponFireType fireType;
	    public bool onlyReloadOnRelease;
	    public int shotsPerMagazine = -1;
	    public bool allowInterruptReload = true;
	    
		[Header("Auto Release Time (Release Fire Type Only)")]
		public float autoReleaseTime = -1f;
		
		[Header("Shot Delay (Over Shots)")]
		public SelectableAnimationCurve shotDelay;

		[Header("Reload Time (Ignored When Using Partial Reload)")]
		public float reloadTime;
		
		[Header("Partial Reload (Over Shots)")]
		public bool usePartialReload;
		public SelectableAnimationCurve partialReloadDelay;

        [Header("Shot Settings")]
        public TankTurretFireCurve releaseSpread;

		[Space()]
		public TankTurretFireCurve projectilesPerShot;

		[Space()]
        public TankTurretFireCurve projectileSpreadPerShot;

		[Space()]
        public TankTurretFireCurve randomConeAngle;

		[Space()]
        public TankTurretFireCurve velocityInheritance;

		[Header("Audio Settings")]
        public AudioEffect fireAudioEffect;

		[Header("UI Settings")]
        public Game.UI.HUD.TankComponents.Weapon hud;
	    public bool averageAimingIndicators;
    }

	[CreateAssetMenu(fileName = "WeaponCollection", menuName = "Tank/Weapon Collection")]
	public class WeaponCollection : ScriptableObject
    {
        public Game.TankComponents.Avatar.Tank avatarPrefab;

        public Weapon[] weapons;
    }
}
