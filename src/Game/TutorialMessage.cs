/*
 * Stores a tutorial message asset's text and looks up its translation under a key built from the
 * asset name, falling back to the raw text when no translation is found. LogTerms collects key and
 * text pairs for export.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    [CreateAssetMenu(menuName="Tutorial/Tutorial Message", fileName="TutorialMessage")]
    public class TutorialMessage : ScriptableObject
    {
        [TextArea]
        public string message;
        public bool dimBackground;
        public string analyticsEvent;

        public string localizedMessage
        {
            get
            {
                // Example: an asset named Intro looks up Intro_TutorialMessage; a null or empty
                // result returns message unchanged.
                string localized = SingletonScriptableObject<Localization>.instance[GetLocalizationKey()];

                if (string.IsNullOrEmpty(localized))
                {
                    return message;
                }

                return localized;
            }
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            // Messages with no text are not exported.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            AddTermKey(terms, GetLocalizationKey(), message);
        }

        protected void AddTermKey(Dictionary<string, string> terms, string key, string text)
        {
            if (string.IsNullOrEmpty(key))
            {
                Debug.LogWarning("Empty key on object " + key);
                return;
            }

            // A key already present keeps its first text; a different text for the same key only
            // logs a warning.
            if (terms.ContainsKey(key))
            {
                if (terms[key] != text)
                {
                    Debug.LogWarning("Duplicate key on object " + key);
                }

                return;
            }

            terms.Add(key, text);
        }

        protected string GetLocalizationKey()
        {
            return name + "_TutorialMessage";
        }
    }
}
