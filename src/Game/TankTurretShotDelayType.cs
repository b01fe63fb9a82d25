namespace Game
{
	/// <summary>
	/// The kinds of a weapon's shot-delay curve that Weapon tells apart: a constant curve is one
	/// reload time per shot, so charging n shots takes n - 1 times its value, and it has no hold
	/// time of its own.
	/// </summary>
	public static class TankTurretShotDelayType
	{
		public const SelectableAnimationCurve.Type ReloadTime = SelectableAnimationCurve.Type.Constant;
	}
}
