/*
 * Variable type collection whose variables are rebuilt from a serialized data array each time
 * Unity deserializes it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
	public abstract class SerializedVariableTypeCollection<T, U> : VariableTypeCollection<T>, ISerializationCallbackReceiver
		where T : Variable
		where U : VariableData
	{
		[SerializeField] private U[] _variableData;
		
		public override string[] GetVariableNames()
		{
			string[] names = new string[_variableData.Length];

			for (int i = 0; i < _variableData.Length; i++)
			{
				// Returns every serialized name as stored, including empty or duplicate ones that
				// the dictionary skips.
				names[i] = _variableData[i].name;
			}

			return names;
		}

		public void OnBeforeSerialize()
		{
			
		}

		public void OnAfterDeserialize()
		{
			if (_variables == null)
			{
				_variables = new Dictionary<string, T>();
			}
			else
			{
				_variables.Clear();
			}

			for (int i = 0; i < _variableData.Length; i++)
			{
				// Empty names are skipped, and the first entry with a given name wins.
				if (!string.IsNullOrEmpty(_variableData[i].name) && !_variables.ContainsKey(_variableData[i].name))
				{
					_variables.Add(_variableData[i].name, CreateVariable(_variableData[i]));
				}
			}
		}

		protected abstract T CreateVariable(U data);
	}
}
