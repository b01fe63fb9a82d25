using UnityEngine;

namespace Game.TankComponents
{
	// Tank buff for numerically clamped values (s.a., health, fuel)
	public class TankMaxValueBuff
	{
		public enum IncreaseValueModifier
		{
			DontModify,    // The current value ignores the buff, and only the maximum value is increased
			AddDifference, // The current value increases along with the maximum value
			Percentage,    // The current value is scaled by the change in the maximum value
			Fill,          // The current value is made equal to the maximum value
		}


		/// <summary>
		/// Clamp keeps the current value unless it exceeds the new maximum; Percentage keeps the
		/// same fraction.
		/// </summary>
		public enum DecreaseValueModifier
		{
			Clamp,
			Percentage,
		}



		public IncreaseValueModifier increaseValueModifier;
		public DecreaseValueModifier decreaseValueModifier;
		public TankValueBuffInt maxValueBuff;



		// Use when the value was already modified before being added to the tank's current set of buff effects
		public int ModifyValueBeforeAdded(int maxValue, int value)
		{
			int newMaxValue = maxValueBuff.ApplyBuff(maxValue);
			if (newMaxValue > maxValue)
				value = ApplyIncreaseValueModifier(maxValue, newMaxValue, value);
			else
				value = ApplyDecreaseValueModifier(maxValue, newMaxValue, value);
			return value;
		}



		// Use when the value has not been modified yet
		public int ModifyValueBeforeRemoved(int maxValue, int value)
		{
			int newMaxValue = maxValueBuff.ApplyBuff(maxValue);
			if (maxValue > newMaxValue)
				value = ApplyIncreaseValueModifier(newMaxValue, maxValue, value);
			else
				value = ApplyDecreaseValueModifier(newMaxValue, maxValue, value);
			return value;
		}



		protected int ApplyIncreaseValueModifier(int maxValue, int newMaxValue, int value)
		{
			switch (increaseValueModifier)
			{
				case IncreaseValueModifier.AddDifference:
					// For example, 60/100 raised to 150 gives 110, capped at 150.
					value = Mathf.Min(value + (newMaxValue - maxValue), newMaxValue);
					break;
				case IncreaseValueModifier.Percentage:
					// For example, 60/100 raised to 150 gives 90; a maximum of 0 divides by zero,
					// and the float result is then cast to int.
					value = (int)(((float)value / (float)maxValue) * newMaxValue);
					break;
				case IncreaseValueModifier.Fill:
					value = newMaxValue;
					break;
			}
			return value;
		}



		protected int ApplyDecreaseValueModifier(int maxValue, int newMaxValue, int value)
		{
			switch (decreaseValueModifier)
			{
				case DecreaseValueModifier.Clamp:
					value = Mathf.Min(value, newMaxValue);
					break;
				case DecreaseValueModifier.Percentage:
					// For example, 90/150 lowered to 100 gives 60; truncation drops any fraction.
					value = (int)(((float)value / (float)maxValue) * newMaxValue);
					break;
			}
			return value;
		}
	}
}
