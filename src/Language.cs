/*
 * Holds one language's translations in the same slot order as the term keys. Calls to
 * PopulateTerms are kept only when UNITY_EDITOR is defined.
 */
using System.Diagnostics;
using UnityEngine;

public class Language : ScriptableObject
{
	[HideInInspector]
	[SerializeField]
	public LanguageCode language;

	[HideInInspector]
	[SerializeField]
	public string[] terms;

	[Conditional("UNITY_EDITOR")]
	public void PopulateTerms(LanguageCode language, string[] termKeys, KeyedSpreadsheet[] spreadsheets)
	{
		this.language = language;
		terms = new string[termKeys.Length];

		var languageKey = language.ToString();

		for (int i = 0; i < spreadsheets.Length; i++)
		{
			for (int j = 0; j < termKeys.Length; j++)
			{
				var value = spreadsheets[i][termKeys[j], languageKey];
				// A later spreadsheet's non-empty value overwrites an earlier one, and slots that
				// no sheet fills stay null.
				if (!string.IsNullOrEmpty(value))
				{
					terms[j] = value;
				}
			}
		}
	}
}
