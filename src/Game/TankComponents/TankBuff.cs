/*
 * Describes a buff asset: stat modifiers applied by ApplyBuff, instant health and shield amounts,
 * duration, order, a stacking flag, and display data. For networking, LoadTankBuffs loads every
 * buff from Resources and numbers them, so a buff is sent as its index. Both ends must load the
 * same set of buffs, and loading must come before any reference is read or written.
 */
using System;
using UnityEngine;

namespace Game.TankComponents
{
	[CreateAssetMenu(fileName="TankBuff", menuName="Tank/Buff")]
	public class TankBuff: ScriptableObject, IComparable<TankBuff>
	{
		[Header("Buff Values")]
		public TankValueBuffInt maxHealth;
		public TankValueBuffInt maxShield;
		public TankValueBuffFloat damageMultiplier;
		public TankValueBuffInt additionalDamage;
		public TankValueBuffFloat maxVelocity;


		[Space]
		[Header("Heal Values")]
		public int health;
		public int shield;


		[Space]
		[Header("Duration")]
		public float duration = -1f;


		[Space]
		[Header("Order")]
		public int order; // The value that determines the order in which buffs should be applied.


		[Header("Stack Limits")]
		public bool stack; // Can the tank have more than one of this type of buff?


		[Space]
		[Header("Display")]
		public Sprite icon;


		[Header("Effects")]
		public Effect effectPrefab;


		
		protected int _index; // The buffs index compared to all the other buffs, used for network serialization



		public void ApplyBuff(Stats stats)
		{
			stats.maxHealth = maxHealth.ApplyBuff(stats.maxHealth);
			stats.maxOvershield = maxShield.ApplyBuff(stats.maxOvershield);
			stats.damageMultiplier = damageMultiplier.ApplyBuff(stats.damageMultiplier);
			stats.additionalDamage = additionalDamage.ApplyBuff(stats.additionalDamage);
			stats.maxVelocity = maxVelocity.ApplyBuff(stats.maxVelocity);
		}



		public int CompareTo(TankBuff otherBuff)
		{
			// Orders buffs by their load index, which StaticVariables assigns; before loading,
			// every index is zero.
			return _index.CompareTo(otherBuff._index);
		}






		#region Network Serialization
		protected class StaticVariables
		{
			public TankBuff[] buffs;
			public int tankBuffIndexBits { get; protected set; }


			public StaticVariables()
			{
				// Load all tank buffs, and save their index
				buffs = Resources.LoadAll<TankBuff>("");
				for (int index = 0; index < buffs.Length; index++)
					buffs[index]._index = index;
				// The bit width depends on the buff count, so adding or removing buff assets
				// changes what is written.
				tankBuffIndexBits = BitUtilities.GetBitsForValue(buffs.Length);
			}
		}


		protected static StaticVariables _staticVariables;



		public static void LoadTankBuffs()
		{
			_staticVariables = new StaticVariables();
		}



		public static void UnLoadTankBuffs()
		{
			_staticVariables = null;
		}



		public static void WriteTankBuffReference(BitWriter writer, TankBuff buff)
		{
			writer.Write(buff._index, _staticVariables.tankBuffIndexBits);
		}



		public static TankBuff ReadTankBuffReference(BitReader reader)
		{
			// Reads an index of that width and returns the buff at that position; an index past
			// the array throws.
			return _staticVariables.buffs[reader.ReadInt(_staticVariables.tankBuffIndexBits)];
		}
		#endregion
	}
}
