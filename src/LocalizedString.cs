using System.Collections.Generic;

[System.Serializable]
public class LocalizedString
{
	// A key to lookup the localized string, preferable if it's set, falling back to the default text
	public string key;

	// A failsafe string
	public string defaultText;

	public string text
	{
		get
		{
			// An empty key or a missing or empty translation both give defaultText.
			if (string.IsNullOrEmpty(key))
			{
				return defaultText;
			}
			else
			{
				var currentText = Localization.instance[key];
				if (string.IsNullOrEmpty(currentText))
				{
					return defaultText;
				}
				else
				{
					return currentText;
				}
			}
		}
	}

	/// <summary>
	/// Collects key to default text pairs; the same key with different default text logs a warning
	/// and keeps the first.
	/// </summary>
	public void LogTerms(Dictionary<string, string> terms)
	{
		if (string.IsNullOrEmpty(key))
		{
			UnityEngine.Debug.LogWarning("Empty key on localized string: " + defaultText);
		}
		else
		{
			if (terms.ContainsKey(key))
			{
				if (terms[key] != defaultText)
				{
					UnityEngine.Debug.LogWarning("Duplicate key on object localized string: " + key + ": " + defaultText);
				}
			}
			else
			{
				terms.Add(key, defaultText);
			}
		}
	}
}
