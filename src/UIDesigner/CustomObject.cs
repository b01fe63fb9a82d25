using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A definition of an object composed of different variables.
	/// This object is also a type of variable collection, which allows editor access to edit these variables and their values.
	/// </summary>
	[CreateAssetMenu(fileName = "CustomObject", menuName = "UI Designer/Custom Object", order = 190)]
	public class CustomObject : VariableCollection
	{}
}
