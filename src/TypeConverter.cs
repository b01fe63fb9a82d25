using System.Runtime.InteropServices;

/// <summary>
/// Overlapping fields over the same eight bytes, so a value written as one type reads back as its
/// raw bytes or as another type. Byte n is byteValue n (little-endian); intValue1 is bytes 4..7.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct TypeConverter
{
	[FieldOffset(0)] public ulong ulongValue;
	[FieldOffset(0)] public long longValue;
	[FieldOffset(0)] public double doubleValue;
	[FieldOffset(0)] public uint uintValue0;
	[FieldOffset(0)] public int intValue0;
	[FieldOffset(0)] public float floatValue0;
	[FieldOffset(0)] public ushort ushortValue0;
	[FieldOffset(0)] public short shortValue0;
	[FieldOffset(0)] public char charValue0;
	[FieldOffset(0)] public char unicodeCharValue0;
	[FieldOffset(0)] public sbyte sbyteValue0;
	[FieldOffset(0)] public byte byteValue0;
	[FieldOffset(1)] public byte byteValue1;
	[FieldOffset(2)] public byte byteValue2;
	[FieldOffset(3)] public byte byteValue3;
	[FieldOffset(4)] public int intValue1;
	[FieldOffset(4)] public byte byteValue4;
	[FieldOffset(5)] public byte byteValue5;
	[FieldOffset(6)] public byte byteValue6;
	[FieldOffset(7)] public byte byteValue7;
}
