/*
 * Packs values into a byte buffer at a running bit position. Each Write passes the buffer and the
 * current bitIndex to BitPacker, which does the encoding, then moves bitIndex forward by the bits
 * that overload takes. Consecutive writes therefore sit end to end with no padding between them.
 * The buffer is either allocated here or supplied by the caller. Clear and Seek only move the
 * position and leave the bytes as they are. This class does no bounds checks of its own, so the
 * buffer must be large enough for every bit written.
 */
using UnityEngine;

public class BitWriter {
	public byte[] buffer {get; protected set;}
	public int bitIndex {get; protected set;}
	/// <summary>
	/// Rounds the bits written up to whole bytes. For example, 9 bits gives ((9 - 1) &gt;&gt; 3) +
	/// 1 = 2, 8 bits gives 1, and 0 bits gives 0.
	/// </summary>
	public int byteCount {get {return (bitIndex <= 0) ? 0 : ((bitIndex - 1) >> 3) + 1;}}

	public BitWriter(int bufferSize) {
		buffer = new byte[bufferSize];
	}
	public BitWriter(byte[] buffer) {
		// The caller's array becomes the buffer itself, so writes land directly in it and bitIndex
		// starts at 0.
		this.buffer = buffer;
	}

	/// <summary>
	/// Moves relative to the current position, and a negative amount steps back. The result is
	/// floored at 0 but not limited by the buffer length.
	/// </summary>
	public void Seek(int amount) {
		bitIndex += amount;
		if(bitIndex < 0) bitIndex = 0;
	}

	public void Clear() {
		bitIndex = 0;
	}

	public void Write(bool value) {
		BitPacker.Write(buffer, value, bitIndex);
		++bitIndex;
	}
	public void Write(char value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 8;
	}
	/// <summary>
	/// The overloads that take a bit count advance by that count capped at the type's width. For
	/// example, Write('a', 12) still advances only 8.
	/// </summary>
	public void Write(char value, int bits) {
		BitPacker.Write(buffer, value, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 8);
	}
	public void Write(sbyte value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 8;
	}
	/// <summary>
	/// The cursor moves by min(bits, 8) whether or not writeSign is set, so any sign bit has to fit
	/// inside bits.
	/// </summary>
	public void Write(sbyte value, int bits, bool writeSign = true) {
		BitPacker.Write(buffer, value, bitIndex, bits, writeSign);
		bitIndex += Mathf.Min(bits, 8);
	}
	public void Write(byte value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 8;
	}
	public void Write(byte value, int bits) {
		BitPacker.Write(buffer, value, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 8);
	}
	public void Write(short value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 16;
	}
	public void Write(short value, int bits, bool writeSign = true) {
		BitPacker.Write(buffer, value, bitIndex, bits, writeSign);
		bitIndex += Mathf.Min(bits, 16);
	}
	public void Write(ushort value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 16;
	}
	public void Write(ushort value, int bits) {
		BitPacker.Write(buffer, value, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 16);
	}
	public void Write(float value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 32;
	}
	/// <summary>
	/// Quantized float: value, max and signed go to BitPacker, and the cursor advances by min(bits,
	/// 32).
	/// </summary>
	public void Write(float value, float max, int bits, bool signed = true) {
		BitPacker.Write(buffer, value, bitIndex, max, bits, signed);
		bitIndex += Mathf.Min(bits, 32);
	}
	public void Write(float value, int bits) {
		BitPacker.Write(buffer, value, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 32);
	}
	public void Write(int value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 32;
	}
	public void Write(int value, int maxBits, bool writeSign = true) {
		BitPacker.Write(buffer, value, bitIndex, maxBits, writeSign);
		bitIndex += Mathf.Min(maxBits, 32);
	}
	public void Write(uint value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 32;
	}
	public void Write(uint value, int bits) {
		BitPacker.Write(buffer, value, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 32);
	}
	public void Write(long value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 64;
	}
	public void Write(long value, int bits, bool writeSign = true) {
		BitPacker.Write(buffer, value, bitIndex, bits, writeSign);
		bitIndex += Mathf.Min(bits, 64);
	}
	public void Write(ulong value) {
		BitPacker.Write(buffer, value, bitIndex);
		bitIndex += 64;
	}
	public void Write(ulong value, int bits) {
		BitPacker.Write(buffer, value, bitIndex, bits);
		bitIndex += Mathf.Min(bits, 64);
	}
	/// <summary>
	/// Unlike the typed overloads, the cursor advances by exactly bitCount with no cap.
	/// </summary>
	public void Write(byte[] bytes, int bitCount) {
		BitPacker.Write(buffer, bytes, bitIndex, bitCount);
		bitIndex += bitCount;
	}
	public void Write(string value) {
		Write(value, false);
	}
	/// <summary>
	/// Advances by one more character than the string length, which leaves room for a terminator; a
	/// null or empty string still takes one character, 8 bits, or 16 when unicode. For example,
	/// "abc" in 8-bit mode takes 32 bits. Repeated strings are written in full: shouldDeduplicate is
	/// accepted from callers but this writer keeps no strings to refer back to.
	/// </summary>
	public void Write(string value, bool unicode = false, bool shouldDeduplicate = false) {
		BitPacker.Write(buffer, value, bitIndex, unicode);
		int charSize = unicode ? 16 : 8;
		bitIndex += string.IsNullOrEmpty(value) ? charSize : (value.Length + 1) * charSize;
	}
	/// <summary>
	/// Both components use bitsPerDimension, so the cursor advances by twice that, with no cap. For
	/// example, 10 bits per dimension moves 20 bits.
	/// </summary>
	public void Write(Vector2 value, float dimensionMaxValue, int bitsPerDimension, bool writeSign = true) {
		BitPacker.Write(buffer, value, bitIndex, dimensionMaxValue, bitsPerDimension, writeSign);
		bitIndex += bitsPerDimension * 2;
	}
	/// <summary>
	/// The direction takes rotationBits and the length takes magnitudeBits, and the cursor advances
	/// by their sum.
	/// </summary>
	public void Write(Vector2 value, float magnitudeMaxValue, int rotationBits, int magnitudeBits) {
		BitPacker.Write(buffer, value, bitIndex, magnitudeMaxValue, rotationBits, magnitudeBits);
		bitIndex += rotationBits + magnitudeBits;
	}
	public void Write(Vector2 value, int rotationBits) {
		BitPacker.Write(buffer, value, bitIndex, rotationBits);
		bitIndex += rotationBits;
	}
	/// <summary>
	/// Advances by bits, 9 by default, whatever writeSign is.
	/// </summary>
	public void WriteRotation(float rotation, int bits = 9, bool writeSign = true) {
		BitPacker.WriteRotation(buffer, rotation, bitIndex, bits, writeSign);
		bitIndex += bits;
	}
}
