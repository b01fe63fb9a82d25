namespace Game
{
	/// <summary>
	/// Along the contact normal, or along the incoming direction reflected by it.
	/// </summary>
	public enum CreateProjectileOnContactNormalType
	{
		Normal,
		Reverse
	}
}
