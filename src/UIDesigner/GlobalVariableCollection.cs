/*
 * A variable collection asset whose class also holds one shared, lazily built registry of every
 * such asset found in Resources.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UIDesigner
{
	/// <summary>
	/// Collection of variables.
	/// </summary>
	[CreateAssetMenu(fileName = "GlobalVariableCollection", menuName = "UI Designer/Global Variable Collection", order = 190)]
	public class GlobalVariableCollection : VariableCollection
	{
		private static GlobalVariableCollectionList _variableCollections;
		
		public static GlobalVariableCollectionList variableCollections
		{
			// Built on first access, so the Resources load runs only once and every caller shares
			// the result.
			get
			{
				if (_variableCollections == null)
				{
					_variableCollections = new GlobalVariableCollectionList();
				}

				return _variableCollections;
			}
		}
	}
}
