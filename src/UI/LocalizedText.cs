/*
 * A text attachment whose text comes from a Localization singleton looked up by key. The text is
 * set in Awake and again on every language change until the component is destroyed. LogTerms
 * collects the component's current TextMeshPro text under its key into a shared dictionary,
 * warning on an empty key or on a key already collected with different text.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [AddComponentMenu("UI/Localized Text", 1000)]
    public class LocalizedText : TextAttachment, ILocalizedObject
    {
        public string key;


        protected override void Awake()
        {
            base.Awake();
            SingletonScriptableObject<Localization>.instance.onLanguageChanged += SetText;
            SetText();
        }

        protected void OnDestroy()
        {
            SingletonScriptableObject<Localization>.instance.onLanguageChanged -= SetText;
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            string originalString = GetComponent<TMPro.TextMeshProUGUI>().text;
            if (string.IsNullOrEmpty(key))
            {
                Debug.LogWarning("Empty key on object " + name);
                return;
            }

            if (terms.ContainsKey(key))
            {
                if (terms[key] != originalString)
                {
                    Debug.LogWarning("Duplicate key on object " + name + ": " + key);
                }
                return;
            }

            terms.Add(key, originalString);
        }


        protected void SetText()
        {
            string localizedString = SingletonScriptableObject<Localization>.instance[key];
            // A null or empty lookup keeps the current text rather than blanking it.
            if (!string.IsNullOrEmpty(localizedString))
            {
                text = localizedString;
            }
        }
    }
}
