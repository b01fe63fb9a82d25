/*
 * Holds per-build configuration as a ScriptableObject asset, which the static settings property
 * loads from Resources and caches.
 */
using UnityEngine;

public class BuildSettings : ScriptableObject
{
	public const string buildSettingsPath = "BuildSettings";
	private static BuildSettings _settings;

	/// <summary>
	/// GET THIS FROM THE INSPECTOR
	/// </summary>
	public string playfabTitleId;
	public string serverCompatabilityVersion;
	public bool branchTestMode;


	public static BuildSettings settings
	{
		get {
			// If no asset is found, the cache stays null, so each later read tries the load again.
			if( _settings == null ) {
				_settings = Resources.Load<BuildSettings>( buildSettingsPath );
			}
			return _settings;
		}
	}
}
