/*
 * Holds named variables in one typed collection per value kind and offers name-based getters,
 * setters and list updaters over them. Each accessor looks the name up in the matching collection.
 * When nothing is found, it does nothing or returns a fallback: false, the current UTC time, 0,
 * null or an empty string. Custom object lists are filled through a caller callback, and plain
 * lists are overwritten element by element.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A collection of <c>Variable</c> instances.
	/// This provides typed collections, as well as convenient access to their values.
	/// </summary>
	public abstract class VariableCollection : ScriptableObject
	{
		/// <summary>
		/// One collection per value kind. Each variable reference type chooses its field through
		/// GetGenericVariableTypeCollection, so adding a kind pairs a field here with a reference
		/// that returns it.
		/// </summary>
		public CustomObjectVariableTypeCollection customObjectVariables;
		public CustomObjectListVariableTypeCollection customObjectListVariables;

		public BoolVariableTypeCollection boolVariables;
		public BoolListVariableTypeCollection boolListVariables;

		public DateTimeVariableTypeCollection dateTimeVariables;

		public FloatVariableTypeCollection floatVariables;
		public FloatListVariableTypeCollection floatListVariables;

		public IntVariableTypeCollection intVariables;
		public IntListVariableTypeCollection intListVariables;

		public SpriteVariableTypeCollection spriteVariables;
		public SpriteListVariableTypeCollection spriteListVariables;

		public StringVariableTypeCollection stringVariables;
		public StringListVariableTypeCollection stringListVariables;

		public void UpdateList<T>(string variableName, List<T> list, Action<T, CustomObject> initializationFunction)
		{
			// A null lookup ends the call and changes nothing. Otherwise the callback receives
			// each source item together with the CustomObject of the element at the same index.
			var customObjListVar = customObjectListVariables[variableName];
			if (customObjListVar == null)
			{
				return;
			}

			customObjListVar.Update<T>(list, initializationFunction);
		}

		/// <summary>
		/// This is the array counterpart of the list overload above, with the same null-lookup and
		/// callback behaviour.
		/// </summary>
		public void UpdateList<T>(string variableName, T[] array, Action<T, CustomObject> initializationFunction)
		{
			var customObjListVar = customObjectListVariables[variableName];
			if (customObjListVar == null)
			{
				return;
			}

			customObjListVar.Update<T>(array, initializationFunction);
		}

		public bool GetBool(string variableName)
		{
			// A missing bool variable reads as false, which looks the same as a stored false.
			var boolVar = boolVariables[variableName];
			if (boolVar == null)
			{
				return false;
			}

			return boolVar.value;
		}

		public void Set(string variableName, bool value)
		{
			// A setter on a missing name does nothing, so a misspelt name leaves the collection
			// unchanged and raises no error.
			var boolVar = boolVariables[variableName];
			if (boolVar == null)
			{
				return;
			}

			boolVar.SetValue(value);
		}

		public void UpdateList(string variableName, List<bool> values)
		{
			var boolListVar = boolListVariables[variableName];
			// A missing bool list is skipped. Otherwise the whole list is replaced in one Update
			// call, which raises a single update notification.
			if (boolListVar != null)
			{
				boolListVar.Update(values);
			}
		}

		public void UpdateList(string variableName, bool[] values)
		{
			var boolListVar = boolListVariables[variableName];
			if (boolListVar != null)
			{
				boolListVar.Update(values);
			}
		}

		public DateTime GetDateTime(string variableName)
		{
			var dateTimeVar = dateTimeVariables[variableName];
			if (dateTimeVar == null)
			{
				// The fallback here is the current UTC time, taken at each call, rather than a
				// fixed default like the other getters use.
				return DateTime.UtcNow;
			}

			return dateTimeVar.value;
		}

		public void Set(string variableName, DateTime value)
		{
			var dateTimeVar = dateTimeVariables[variableName];
			if (dateTimeVar == null)
			{
				return;
			}

			dateTimeVar.SetValue(value);
		}

		public float GetFloat(string variableName)
		{
			var floatVar = floatVariables[variableName];
			if (floatVar == null)
			{
				// A missing float variable returns 0, the same as a stored 0.
				return 0;
			}

			return floatVar.value;
		}

		public void Set(string variableName, float value)
		{
			var floatVar = floatVariables[variableName];
			if (floatVar == null)
			{
				return;
			}

			floatVar.SetValue(value);
		}

		public void UpdateList(string variableName, List<float> values)
		{
			var floatListVar = floatListVariables[variableName];
			if (floatListVar != null)
			{
				floatListVar.Update(values);
			}
		}

		public void UpdateList(string variableName, float[] values)
		{
			var floatListVar = floatListVariables[variableName];
			if (floatListVar != null)
			{
				floatListVar.Update(values);
			}
		}

		public int GetInt(string variableName)
		{
			var intVar = intVariables[variableName];
			if (intVar == null)
			{
				return 0;
			}

			return intVar.value;
		}

		public void Set(string variableName, int value)
		{
			var intVar = intVariables[variableName];
			if (intVar == null)
			{
				return;
			}

			intVar.SetValue(value);
		}

		public void UpdateList(string variableName, List<int> values)
		{
			var intListVar = intListVariables[variableName];
			if (intListVar != null)
			{
				intListVar.Update(values);
			}
		}

		public void UpdateList(string variableName, int[] values)
		{
			var intListVar = intListVariables[variableName];
			if (intListVar != null)
			{
				intListVar.Update(values);
			}
		}

		public Sprite GetSprite(string variableName)
		{
			var spriteVar = spriteVariables[variableName];
			if (spriteVar == null)
			{
				// A missing sprite variable returns null, which is also what an unassigned Sprite
				// holds.
				return null;
			}

			return spriteVar.value;
		}

		public void Set(string variableName, Sprite value)
		{
			var spriteVar = spriteVariables[variableName];
			if (spriteVar == null)
			{
				return;
			}

			spriteVar.SetValue(value);
		}

		public void UpdateList(string variableName, List<Sprite> values)
		{
			var spriteListVar = spriteListVariables[variableName];
			if (spriteListVar != null)
			{
				spriteListVar.Update(values);
			}
		}

		public void UpdateList(string variableName, Sprite[] values)
		{
			var spriteListVar = spriteListVariables[variableName];
			if (spriteListVar != null)
			{
				spriteListVar.Update(values);
			}
		}

		public string GetString(string variableName)
		{
			var stringVar = stringVariables[variableName];
			if (stringVar == null)
			{
				// A missing string variable returns an empty string, not null, so callers can use
				// the result without a null check.
				return "";
			}

			return stringVar.value;
		}

		public void Set(string variableName, string value)
		{
			var stringVar = stringVariables[variableName];
			if (stringVar == null)
			{
				return;
			}

			stringVar.SetValue(value);
		}

		public void UpdateList(string variableName, List<string> values)
		{
			var stringListVar = stringListVariables[variableName];
			if (stringListVar != null)
			{
				stringListVar.Update(values);
			}
		}

		/// <summary>
		/// String lists follow the same pattern as the other plain lists, and each element is
		/// overwritten through SetValue.
		/// </summary>
		public void UpdateList(string variableName, string[] values)
		{
			var stringListVar = stringListVariables[variableName];
			if (stringListVar != null)
			{
				stringListVar.Update(values);
			}
		}
	}
}
