/*
 * Asset that names one backend leaderboard, gives its localized title, and sets the start position
 * and entry count to request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Social
{
	[CreateAssetMenu(fileName = "LeaderboardSettings", menuName = "Social/Leaderboard Settings")]
	public class LeaderboardSettings : ScriptableObject, ILocalizedObject
	{
		public string leaderboardName;
		public LocalizedString displayName;

		public int startPosition;
		public int maxCount;

		public void LogTerms(Dictionary<string, string> terms)
		{
			displayName.LogTerms(terms);
		}
	}
}
