namespace UIDesigner
{
	/// <summary>
	/// What a state tween collection does with its game object: nothing, activate it before
	/// tweening, or deactivate it once every tween is done.
	/// </summary>
	public enum ActivationAction
	{
		None,
		Activate,
		Deactivate
	}
}
