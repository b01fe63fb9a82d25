/// <summary>
/// Pair of unsigned values, as BitPacker packs a quantised vector.
/// </summary>
public struct UIntVector2
{
	public uint x;
	public uint y;

	public UIntVector2(uint x, uint y)
	{
		this.x = x;
		this.y = y;
	}
}
