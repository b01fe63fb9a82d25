using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A sprite variable.
	/// </summary>
	[Serializable]
	public class SpriteVariable : SettableSingleVariable<Sprite>
	{
		public SpriteVariable() : base()
		{}
	}
}
