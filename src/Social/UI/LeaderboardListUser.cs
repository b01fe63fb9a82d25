/*
 * Draws one leaderboard entry, hiding itself for a null entry and highlighting the local player.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Social.UI
{
	public class LeaderboardListUser : MonoBehaviour, ILocalizedObject
	{
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI positionText;
		public TextMeshProUGUI scoreText;

		public LocalizedString you;
		public Color normalColor;
		public Color youColor;

		public void UpdateUser(SocialUserLeaderboard user)
		{
			if(user == null)
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);

			Color color;

			// The local player's row shows the localized "you" text in capitals and uses youColor
			// on all three texts.
			if(user.playerId == SocialUser.localUser.playerId)
			{
				nameText.text = you.text.ToUpper();
				color = youColor;
			}
			else
			{
				nameText.text = user.name;
				color = normalColor;
			}

			nameText.color = color;
			positionText.color = color;
			scoreText.color = color;

			// Positions are zero-based, so position 0 shows as "1.".
			positionText.text = (user.position + 1) + ".";
			scoreText.text = user.score.ToString();
		}

		public void LogTerms(Dictionary<string, string> terms)
		{
			this.you.LogTerms(terms);
		}
	}
}
