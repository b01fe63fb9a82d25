/*
 * A singleton asset that maps term keys to slot indices and serves the current language's term for
 * a key. OnLoaded builds a language set and a key-to-index dictionary from the serialized arrays.
 * It then loads the Language asset for the system language, falling back to a regional variant and
 * then to the default language. The indexer returns null until a language is loaded and for
 * unknown keys. Setting currentLanguage reloads and raises onLanguageChanged only when a different
 * asset results.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

[SingletonScriptableObjectPath("Localization", resourcesPath = "Assets/Localization/Resources/")]
public class Localization : SingletonScriptableObject<Localization>
{
	public const string languagesResourcesPath = "Assets/Localization/Resources/";
	public const string languagesPath = "Languages/";

	[HideInInspector]
	[SerializeField]
	protected LanguageCode[] _languages;

	[HideInInspector]
	[SerializeField]
	protected string[] _termKeys;

	[HideInInspector]
	[SerializeField]
	protected LanguageCode _defaultLanguage;

	/// <summary>
	/// Built in OnLoaded, and left null if loading returns early.
	/// </summary>
	protected HashSet<LanguageCode> _organizedLanguages;
	protected Dictionary<string, int> _organizedTermKeys;

	protected Language _currentLanguage;

	public event System.Action onLanguageChanged;

	public string this[string termKey]
	{
		get
		{
			if (_currentLanguage == null)
			{
				return null;
			}

			if (!_organizedTermKeys.TryGetValue(termKey, out int index))
			{
				return null;
			}

			// Relies on each Language asset's terms following the order of _termKeys.
			return _currentLanguage.terms[index];
		}
	}

	public LanguageCode currentLanguage
	{
		get
		{
			if (_currentLanguage != null)
			{
				return _currentLanguage.language;
			}

			// N stands in when no language asset is loaded.
			return LanguageCode.N;
		}
		set
		{
			if (_currentLanguage.language == value)
			{
				return;
			}

			// Asset references are compared rather than codes, so a request that falls back to the
			// already loaded language raises no event.
			var startLanguageCode = _currentLanguage;

			SwitchCurrentLanguage(value);

			if (startLanguageCode != _currentLanguage)
			{
				onLanguageChanged?.Invoke();
			}
		}
	}

	[Conditional("UNITY_EDITOR")]
	public void CreateLanguages(KeyedSpreadsheet[] spreadsheets)
	{
	}

	protected override void OnLoaded()
	{
		// Without languages, keys or a default language, nothing is set up and no language is
		// loaded.
		if (_languages == null ||
			_termKeys == null ||
			_defaultLanguage == LanguageCode.N)
		{
			return;
		}

		_organizedLanguages = new HashSet<LanguageCode>(_languages);

		_organizedTermKeys = new Dictionary<string, int>(_termKeys.Length);
		for (int i = 0; i < _termKeys.Length; i++)
		{
			// Dictionary.Add throws on a duplicate term key, which stops the rest of loading.
			_organizedTermKeys.Add(_termKeys[i], i);
		}

		SwitchCurrentLanguage(SystemLanguageToCode(Application.systemLanguage));
	}

	protected void SwitchCurrentLanguage(LanguageCode code)
	{
		// When the code is unavailable, PT falls back to PT_BR and EN to EN_GB, then to EN_US.
		// Every other missing code, or a missing variant, uses the default language.
		if (!_organizedLanguages.Contains(code))
		{
			LanguageCode fallback = LanguageCode.N;

			switch(code)
			{
				case LanguageCode.PT:
				{
					if (_organizedLanguages.Contains(LanguageCode.PT_BR))
					{
						fallback = LanguageCode.PT_BR;
					}

					break;
				}
				case LanguageCode.EN:
				{
					if (_organizedLanguages.Contains(LanguageCode.EN_GB))
					{
						fallback = LanguageCode.EN_GB;
					}
					else if (_organizedLanguages.Contains(LanguageCode.EN_US))
					{
						fallback = LanguageCode.EN_US;
					}

					break;
				}
			}

			if (fallback != LanguageCode.N)
			{
				code = fallback;
			}
			else
			{
				code = _defaultLanguage;
			}
		}

		// Loads the resource named after the enum member, so EN_GB becomes "Languages/EN_GB".
		_currentLanguage = Resources.Load<Language>(languagesPath + code.ToString());
	}

	/// <summary>
	/// Maps Unity's system language to a code, and any value without a case returns N.
	/// </summary>
	public LanguageCode SystemLanguageToCode(SystemLanguage language)
	{
		switch (language)
		{
			case SystemLanguage.Afrikaans:
				return LanguageCode.AF;

			case SystemLanguage.Arabic:
				return LanguageCode.AR;

			case SystemLanguage.Basque:
				return LanguageCode.BA;

			case SystemLanguage.Belarusian:
				return LanguageCode.BE;

			case SystemLanguage.Bulgarian:
				return LanguageCode.BG;

			case SystemLanguage.Catalan:
				return LanguageCode.CA;

			case SystemLanguage.Chinese:
				return LanguageCode.ZH;

			case SystemLanguage.Czech:
				return LanguageCode.CS;

			case SystemLanguage.Danish:
				return LanguageCode.DA;

			case SystemLanguage.Dutch:
				return LanguageCode.NL;

			case SystemLanguage.English:
				return LanguageCode.EN;

			case SystemLanguage.Estonian:
				return LanguageCode.ET;

			case SystemLanguage.Faroese:
				return LanguageCode.FA;

			case SystemLanguage.Finnish:
				return LanguageCode.FI;

			case SystemLanguage.French:
				return LanguageCode.FR;

			case SystemLanguage.German:
				return LanguageCode.DE;

			case SystemLanguage.Greek:
				return LanguageCode.EL;

			case SystemLanguage.Hebrew:
				return LanguageCode.HE;

			case SystemLanguage.Hungarian:
				return LanguageCode.HU;

			case SystemLanguage.Icelandic:
				return LanguageCode.IS;

			case SystemLanguage.Indonesian:
				return LanguageCode.ID;

			case SystemLanguage.Italian:
				return LanguageCode.IT;

			case SystemLanguage.Japanese:
				return LanguageCode.JA;

			case SystemLanguage.Korean:
				return LanguageCode.KO;

			case SystemLanguage.Latvian:
				return LanguageCode.LA;

			case SystemLanguage.Lithuanian:
				return LanguageCode.LT;

			case SystemLanguage.Norwegian:
				return LanguageCode.NO;

			case SystemLanguage.Polish:
				return LanguageCode.PL;

			case SystemLanguage.Portuguese:
				return LanguageCode.PT;

			case SystemLanguage.Romanian:
				return LanguageCode.RO;

			case SystemLanguage.Russian:
				return LanguageCode.RU;

			case SystemLanguage.SerboCroatian:
				return LanguageCode.SH;

			case SystemLanguage.Slovak:
				return LanguageCode.SK;

			case SystemLanguage.Slovenian:
				return LanguageCode.SL;

			case SystemLanguage.Spanish:
				return LanguageCode.ES;

			case SystemLanguage.Swedish:
				return LanguageCode.SW;

			case SystemLanguage.Thai:
				return LanguageCode.TH;

			case SystemLanguage.Turkish:
				return LanguageCode.TR;

			case SystemLanguage.Ukrainian:
				return LanguageCode.UK;

			case SystemLanguage.Vietnamese:
				return LanguageCode.VI;

			// Simplified Chinese shares ZH with plain Chinese, and only Traditional Chinese gets
			// its own code.
			case SystemLanguage.ChineseSimplified:
				return LanguageCode.ZH;

			case SystemLanguage.ChineseTraditional:
				return LanguageCode.ZH_TW;

			case SystemLanguage.Unknown:
			{
				return LanguageCode.N;
			}
		}

		return LanguageCode.N;
	}
}
