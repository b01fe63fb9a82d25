/// <summary>
/// The local axis a path's points are flattened on; None leaves them free.
/// </summary>
public enum PathConstraints
{
	None = 0,
	X,
	Y,
	Z
}
