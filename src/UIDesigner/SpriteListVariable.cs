using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A list of sprite variables.
	/// </summary>
	[Serializable]
	public class SpriteListVariable : DatalessListVariable<Sprite, SpriteVariable>
	{}
}
