/*
 * Displays the live team count through a localized format string and hides itself at Start when
 * battle royale mode is active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class TeamCountText : TextAttachment, ILocalizedObject
    {
        public LocalizedString prefix;

        /// <summary>
        /// Starts at -1 so the first Update in play mode formats the text; after that the text is
        /// rebuilt only when PlayerCount.teams changes.
        /// </summary>
        protected int _teams = -1;

        protected void Start()
        {
            if (BattleRoyale.active)
            {
                gameObject.SetActive(false);
            }
        }

        protected void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (_teams != PlayerCount.teams)
            {
                _teams = PlayerCount.teams;
                text = string.Format(prefix.text, _teams);
            }
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            prefix.LogTerms(terms);
        }
    }
}
