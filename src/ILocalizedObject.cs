using System.Collections.Generic;

/// <summary>
/// An object with localized texts, which adds each term key and its default text for export.
/// </summary>
public interface ILocalizedObject
{
	void LogTerms(Dictionary<string, string> terms);
}
