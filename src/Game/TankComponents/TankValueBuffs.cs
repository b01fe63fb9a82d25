/*
 * Applies one configured modifier to a stat: Add adds buffValue, Multiply scales by it, Min caps
 * the value at buffValue and Max raises it to at least buffValue. Any other type leaves the value
 * unchanged, and integer stats are computed as floats.
 */
using System;
using UnityEngine;

namespace Game.TankComponents
{
	public abstract class TankValueBuff<T>
	{
		public TankValueBuffType type;
		public float buffValue;


		public abstract T ApplyBuff(T value);



		protected float ApplyBuffToFloat(float value)
		{
			switch (type)
			{
				case TankValueBuffType.Add:
					value += buffValue;
					break;
				case TankValueBuffType.Multiply:
					value *= buffValue;
					break;
				case TankValueBuffType.Min:
					value = Mathf.Min(value, buffValue);
					break;
				case TankValueBuffType.Max:
					value = Mathf.Max(value, buffValue);
					break;
			}
			return value;
		}
	}




	[Serializable]
	public class TankValueBuffFloat: TankValueBuff<float>
	{
		public override float ApplyBuff(float value)
		{
			return ApplyBuffToFloat(value);
		}
	}




	[Serializable]
	public class TankValueBuffInt: TankValueBuff<int>
	{
		public override int ApplyBuff(int value)
		{
			// The cast truncates toward zero: 10 multiplied by 1.25 gives 12.5, which becomes 12.
			return (int)ApplyBuffToFloat(value);
		}
	}
}
