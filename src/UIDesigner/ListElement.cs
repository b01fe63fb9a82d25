/*
 * Stores a list position and extra indices, passed in by its instantiator, in local int providers.
 */
using UnityEngine;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/List Element")]
	public class ListElement : MonoBehaviour
	{
		[SerializeField] private LocalIntProvider _index;
		[SerializeField] private LocalIntProvider[] _extraIndices;

		public void Initialize(int index, int[] extraIndexValues)
		{
			for (int i = 0; i < extraIndexValues.Length; i++)
			{
				// Values beyond the length of _extraIndices are dropped.
				if (i < _extraIndices.Length)
				{
					_extraIndices[i].SetValue(extraIndexValues[i]);
				}
			}

			_index.SetValue(index);
		}
	}
}
