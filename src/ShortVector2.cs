/*
 * Holds two 16-bit values with value equality, wrapping arithmetic and a hash that packs both into
 * one int.
 */
using System;

/// <summary>
/// Pair of 16-bit values, such as a grid cell; usable as a dictionary key.
/// </summary>
[Serializable]
public struct ShortVector2
{
	public short x;
	public short y;

	/// <summary>
	/// Each int keeps only its low 16 bits, so 40000 becomes -25536; the + and - operators wrap the
	/// same way.
	/// </summary>
	public ShortVector2(int x, int y)
	{
		this.x = (short)x;
		this.y = (short)y;
	}

	public static ShortVector2 operator +(ShortVector2 a, ShortVector2 b) { return new ShortVector2(a.x + b.x, a.y + b.y); }
	public static ShortVector2 operator -(ShortVector2 a, ShortVector2 b) { return new ShortVector2(a.x - b.x, a.y - b.y); }
	public static bool operator ==(ShortVector2 a, ShortVector2 b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(ShortVector2 a, ShortVector2 b) { return a.x != b.x || a.y != b.y; }

	public override bool Equals(object obj) { return obj is ShortVector2 && this == (ShortVector2)obj; }
	/// <summary>
	/// x fills the high 16 bits and y, read unsigned, the low 16, so no two pairs share a hash: (1,
	/// -1) gives 131071.
	/// </summary>
	public override int GetHashCode() { return (x << 16) ^ (ushort)y; }
}
