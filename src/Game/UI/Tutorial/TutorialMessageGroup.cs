using System;

namespace Game.UI.Tutorial
{
	/// <summary>Messages of a tutorial read one after another; shown while conditionsMet holds.</summary>
	[Serializable]
	public class TutorialMessageGroup
	{
		public TutorialMessage[] messages;

		public virtual bool conditionsMet
		{
			get { return true; }
		}
	}
}
