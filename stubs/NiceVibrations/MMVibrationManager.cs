// Stand-in for the NiceVibrations haptics plugin: there is no device to vibrate here, so a haptic does nothing.
namespace MoreMountains.NiceVibrations
{
	public enum HapticTypes
	{
		MediumImpact,
		HeavyImpact
	}

	public static class MMVibrationManager
	{
		public static void Haptic (HapticTypes type) { }
	}
}
