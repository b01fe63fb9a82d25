using UnityEngine;

/// <summary>
/// This utility class takes an existing array of bytes (buffer)
/// and provides a function interface for specified by the bit index
/// into that buffer zero indexed from the start.
/// </summary>
public class BitReader {
	public byte[] buffer { get; protected set; }
	public int bitIndex { get; protected set; }

	/// <summary>
	/// The number of bytes it takes to hold the bits read so far by this reader.
	/// </summary>
	public int byteCount {
		// Rounds up to whole bytes: bitIndex 9 gives ((9 - 1) >> 3) + 1 = 2.
		get {
			if (bitIndex <= 0) { return 0; }
			return ((bitIndex - 1) >> 3) + 1;
		}
	}

	public BitReader(int bufferSize) { buffer = new byte[bufferSize]; }
	/// <summary>
	/// The given array is used directly, not copied.
	/// </summary>
	public BitReader(byte[] buffer) { this.buffer = buffer; }

	/// <summary>
	/// Resets the internal bit index back to zero.
	/// </summary>
	public void Clear() {
		// Only the index is reset; the buffer contents stay as they are.
		bitIndex = 0;
	}

	/// <summary>
	/// Sets the buffer to the given buffer and sets the bit index to 0.
	/// </summary>
	public void SetBuffer(byte[] buffer) {
		this.buffer = buffer;
		this.bitIndex = 0;
	}

	#region Reading Functions
	/// <summary>
	/// Reads a bool value from the buffer and increments
	/// the bit index by 1.
	/// </summary>
	public bool ReadBool() {
		bool value = BitPacker.ReadBool(buffer, bitIndex);
		bitIndex++;
		return value;
	}

	/// <summary>
	/// Reads a char value from the buffer assuming the char
	/// was written using 8 bits, and increments the bit index
	/// by 8.
	/// </summary>
	public char ReadChar() {
		char value = BitPacker.ReadChar(buffer, bitIndex);
		bitIndex += 8;
		return value;
	}

	/// <summary>
	/// Reads a char value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public char ReadChar(int bits) {
		char value = BitPacker.ReadChar(buffer, bitIndex, bits);
		// Advances by the clamped width, the same number of bits that BitPacker read.
		bitIndex += Mathf.Min(bits, 8);
		return value;
	}

	/// <summary>
	/// Reads a sbyte value from the buffer assuming the entire sbyte
	/// was written (using 8 bits), and increments the bit index by 8.
	/// </summary>
	public sbyte ReadSByte() {
		sbyte value = BitPacker.ReadSByte(buffer, bitIndex);
		bitIndex += 8;
		return value;
	}

	/// <summary>
	/// Reads a sbyte value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public sbyte ReadSByte(int bits, bool readSign = true) {
		sbyte value = BitPacker.ReadSByte(buffer, bitIndex, bits, readSign);
		// The sign bit, when used, is inside bits, so the advance is still bits capped at 8.
		bitIndex += Mathf.Min(bits, 8);
		return value;
	}

	/// <summary>
	/// Reads a byte value from the buffer assuming the entire byte was
	/// written (using 8 bits), and increments the bit index by 8.
	/// </summary>
	public byte ReadByte() {
		byte value = BitPacker.ReadByte(buffer, bitIndex);
		bitIndex += 8;
		return value;
	}

	/// <summary>
	/// Reads a byte value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public byte ReadByte(int bits) {
		byte value = BitPacker.ReadByte(buffer, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 8);
		return value;
	}

	/// <summary>
	/// Reads a short value from the buffer assuming the entire short
	/// was written (using 16 bits), and increments the bit index by 16.
	/// </summary>
	public short ReadShort() {
		short value = BitPacker.ReadShort(buffer, bitIndex);
		bitIndex += 16;
		return value;
	}

	/// <summary>
	/// Reads a short value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public short ReadShort(int bits, bool readSign = true) {
		short value = BitPacker.ReadShort(buffer, bitIndex, bits, readSign);
		bitIndex += Mathf.Min(bits, 16);
		return value;
	}

	/// <summary>
	/// Reads a ushort value from the buffer assuming the entire ushort
	/// was written (using 16 bits), and increments the bit index by 16.
	/// </summary>
	public ushort ReadUShort() {
		ushort value = BitPacker.ReadUShort(buffer, bitIndex);
		bitIndex += 16;
		return value;
	}

	/// <summary>
	/// Reads a ushort value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public ushort ReadUShort(int bits) {
		ushort value = BitPacker.ReadUShort(buffer, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 16);
		return value;
	}

	/// <summary>
	/// Reads a float value from the buffer assuming the entire float
	/// was written (using 32 bits), and increments the bit index by 32.
	/// </summary>
	public float ReadFloat() {
		float value = BitPacker.ReadFloat(buffer, bitIndex);
		bitIndex += 32;
		return value;
	}

	/// <summary>
	/// Reads a float value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public float ReadFloat(float max, int bits, bool signed = true) {
		float value = BitPacker.ReadFloat(buffer, bitIndex, max, bits, signed);
		// Capped at 32, matching the raw float read used for larger widths.
		bitIndex += Mathf.Min(bits, 32);
		return value;
	}

	/// <summary>
	/// Reads an int value from the buffer assuming the entire int
	/// was written (using 32 bits), and increments the bit index by 32.
	/// </summary>
	public int ReadInt() {
		int value = BitPacker.ReadInt(buffer, bitIndex);
		bitIndex += 32;
		return value;
	}

	/// <summary>
	/// Reads an int value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public int ReadInt(int maxBits, bool readSign = true) {
		int value = BitPacker.ReadInt(buffer, bitIndex, maxBits, readSign);
		bitIndex += Mathf.Min(maxBits, 32);
		return value;
	}

	/// <summary>
	/// Reads a uint value from the buffer assuming the entire uint
	/// was written (using 32 bits), and increments the bit index by 32.
	/// </summary>
	public uint ReadUInt() {
		uint value = BitPacker.ReadUInt(buffer, bitIndex);
		bitIndex += 32;
		return value;
	}

	/// <summary>
	/// Reads a uint value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public uint ReadUInt(int bits) {
		uint value = BitPacker.ReadUInt(buffer, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 32);
		return value;
	}

	/// <summary>
	/// Reads a long value from the buffer assuming the entire long
	/// was written (using 64 bits), and increments the bit index by 64.
	/// </summary>
	public long ReadLong() {
		long value = BitPacker.ReadLong(buffer, bitIndex);
		bitIndex += 64;
		return value;
	}

	/// <summary>
	/// Reads a long value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public long ReadLong(int bits, bool readSign) {
		long value = BitPacker.ReadLong(buffer, bitIndex, bits, readSign);
		// Has no default for readSign, unlike the other signed readers.
		bitIndex += Mathf.Min(bits, 64);
		return value;
	}

	/// <summary>
	/// Reads a ulong value from the buffer assuming the entire ulong
	/// was written (using 64 bits), and increments the bit index by 64.
	/// </summary>
	public ulong ReadULong() {
		ulong value = BitPacker.ReadULong(buffer, bitIndex);
		bitIndex += 64;
		return value;
	}

	/// <summary>
	/// Reads a ulong value from the buffer using the given bits,
	/// and increments the bit index by the given bits.
	/// </summary>
	public ulong ReadULong(int bits) {
		ulong value = BitPacker.ReadULong(buffer, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 64);
		return value;
	}

	public string ReadString() {
		return ReadString(false);
	}

	/// <summary>
	/// The returned string holds no terminator, so the advance adds it back. Strings are always
	/// written whole, deduplicated or not.
	/// </summary>
	public string ReadString(bool unicode = false, bool shouldDeduplicate = false) {
		string value = BitPacker.ReadString(buffer, bitIndex, unicode);

		int charSize = unicode ? 16 : 8;
		if (string.IsNullOrEmpty(value)) {
			// An empty string still used one terminator char.
			bitIndex += charSize;
		} else {
			// "ab" at 8 bits advances (2 + 1) * 8 = 24 bits.
			bitIndex += (value.Length + 1) * charSize;
		}
		return value;
	}

	public float ReadRotation(int rotationBits = 9, bool readSign = true) {
		float value = BitPacker.ReadRotation(buffer, bitIndex, rotationBits, readSign);
		// Advances by rotationBits uncapped; the sign bit, if any, is inside that count.
		bitIndex += rotationBits;
		return value;
	}

	public Vector2 ReadVector2(float maxDimensionValue, int bitsPerDimension, bool readSign = true) {
		Vector2 value = BitPacker.ReadVector2(buffer, bitIndex, maxDimensionValue, bitsPerDimension, readSign);
		// Two dimensions of bitsPerDimension each, matching the Vector2 Write.
		bitIndex += bitsPerDimension * 2;
		return value;
	}

	public Vector2 ReadDirection(float maxMagnitudeValue, int rotationBits, int magnitudeBits) {
		Vector2 value = BitPacker.ReadDirection(buffer, bitIndex, maxMagnitudeValue, rotationBits, magnitudeBits);
		// Rotation then magnitude, matching the rotation-magnitude Write.
		bitIndex += rotationBits + magnitudeBits;
		return value;
	}

	public Vector2 ReadNormalizedDirection(int rotationBits) {
		Vector2 value = BitPacker.ReadNormalizedDirection(buffer, bitIndex, rotationBits);
		bitIndex += rotationBits;
		return value;
	}
	#endregion
}
