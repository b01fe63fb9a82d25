/*
 * Name-keyed lookup of all GlobalVariableCollection assets loaded from Resources when the list is
 * constructed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
	public class GlobalVariableCollectionList
	{
		public GlobalVariableCollection this[string name]
		{
			get
			{
				GlobalVariableCollection list;
				
				// Null, empty or unknown names return null rather than throwing.
				if (!string.IsNullOrEmpty(name) && _lists.TryGetValue(name, out list))
				{
					return list;
				}

				return null;
			}
		}
		
		private Dictionary<string, GlobalVariableCollection> _lists;

		public GlobalVariableCollectionList()
		{
			GlobalVariableCollection[] globalLists = Resources.LoadAll<GlobalVariableCollection>("");
			_lists = new Dictionary<string, GlobalVariableCollection>(globalLists.Length);
			
			for (int i = 0; i < globalLists.Length; i++)
			{
				// Asset names must be unique; the first asset loaded keeps the name and later ones
				// with the same name are only logged.
				if (!_lists.ContainsKey(globalLists[i].name))
				{
					_lists.Add(globalLists[i].name, globalLists[i]);
				}
				else
				{
					Debug.LogWarning("Duplicate Global Variable Collection: " + globalLists[i].name);
				}
			}
		}
	}
}
