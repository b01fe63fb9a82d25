using UnityEngine;

// This is a utility class for packing values of different bit sizes
// and converting known single byte bit sizes into bytes and back.
public static class BitPacker {
	/// <summary>
	/// Upper bound for all rotation encodings; rotations are degrees measured clockwise from +y.
	/// </summary>
	private const float rotationMaxValue = 360f;

	// temporary values used for typecasting between value types
	private static TypeConverter _converter;

	/// <summary>
	/// The sign is dropped by Abs, and a value above maxValue gives more than bits can hold. With
	/// value 180, maxValue 360 and 8 bits: 180 / 360 * 255 = 127.5, rounded to 128.
	/// </summary>
	public static uint GetUIntForFloat(float value, float maxValue, int bits) {
		return (uint)Mathf.RoundToInt(Mathf.Abs(value) / maxValue * ((1 << bits) - 1));
	}

	/// <summary>
	/// Converts the given normalized value, which is expected to range from 0 to 1,
	/// to a uint that will use the given number of bits.
	/// </summary>
	public static uint GetUIntForNormalizedFloat(float value, int bits) {
		// The sign is dropped; 0.5 with 8 bits gives round(127.5) = 128.
		return (uint)Mathf.RoundToInt(Mathf.Abs(value) * ((1 << bits) - 1));
	}

	/// <summary>
	/// Converts the given normalized value, which is expected to range from -1 to 1,
	/// to an int that will use the given number of bits.
	/// </summary>
	public static int GetIntForFloat(float value, float maxValue, int bits) {
		// Keeps the sign, so a negative result needs a separate sign bit when written.
		return Mathf.RoundToInt(value / maxValue * ((1 << bits) - 1));
	}

	/// <summary>
	/// Converts the given normalized value, which is expected to range from 0 to 1,
	/// to an int that will use the given number of bits.
	/// </summary>
	public static int GetIntForNormalizedFloat(float value, int bits) {
		return Mathf.RoundToInt(value * ((1 << bits) - 1));
	}

	/// <summary>
	/// Converts the given rotation, a value from 0 to 360 (in degrees), to a uint value,
	/// using the given number of bits to represent the rotation.
	/// </summary>
	public static uint GetUIntForRotation(float rotation, int bits) {
		return GetUIntForFloat(rotation, rotationMaxValue, bits);
	}

	/// <summary>
	/// Converts the given normalized Vector2 into a rotation value represented in the range 0 to 360 (in degrees),
	/// and then stores this rotation value in a uint, using the given number of bits.
	/// </summary>
	public static uint GetUIntRotationForVector2(Vector2 value, int rotationBits) {
		// The vector is normalized first because the angle below comes from Acos(y), which needs a
		// unit y.
		return GetUIntRotationForNormalizedVector2(value.normalized, rotationBits);
	}

	/// <summary>
	/// Converts the given normalized Vector2 into a rotation value represented in the range 0 to 360 (in degrees),
	/// and then stores this rotation value in a uint, using the given number of bits.
	/// </summary>
	public static uint GetUIntRotationForNormalizedVector2(Vector2 value, int rotationBits) {
		// Acos gives 0..180 degrees from +y; a negative x mirrors it into 180..360. (1,0) gives 90
		// and (-1,0) gives 270, matching the (sin, cos) decode below.
		float rotation = Mathf.Acos(value.y) * Mathf.Rad2Deg;
		if (value.x < 0) {
			rotation = rotationMaxValue - rotation;
		}
		return GetUIntForFloat(rotation, rotationMaxValue, rotationBits);
	}

	/// <summary>
	/// Stores the given Vector2 in a UIntVector2.
	/// </summary>
	/// <param name="bitsPerDimension">The total number of bits each dimension of the Vector2 will take.</param>
	public static UIntVector2 GetUIntVector2ForVector2(Vector2 value, float maxDimensionValue, int bitsPerDimension) {
		return new UIntVector2(GetUIntForFloat(value.x, maxDimensionValue, bitsPerDimension),
		                       GetUIntForFloat(value.y, maxDimensionValue, bitsPerDimension));
	}

	/// <summary>
	/// Stores the given normalized Vector2 in a UIntVector2.
	/// </summary>
	/// <param name="bitsPerDimension">The total number of bits each dimension of the Vector2 will take.</param>
	public static UIntVector2 GetUIntVector2ForNormalizedVector2(Vector2 value, int bitsPerDimension) {
		return new UIntVector2(GetUIntForNormalizedFloat(value.x, bitsPerDimension),
		                       GetUIntForNormalizedFloat(value.y, bitsPerDimension));
	}

	/// <summary>
	/// Stores the given Vector2 in an IntVector2.
	/// </summary>
	/// <param name="bitsPerDimension">The total number of bits each dimension of the Vector2 will take.</param>
	public static IntVector2 GetIntVector2ForVector2(Vector2 value, float maxDimensionValue, int bitsPerDimension) {
		return new IntVector2(GetIntForFloat(value.x, maxDimensionValue, bitsPerDimension),
		                      GetIntForFloat(value.y, maxDimensionValue, bitsPerDimension));
	}

	/// <summary>
	/// Stores the given normalized Vector2 in an IntVector2.
	/// </summary>
	/// <param name="bitsPerDimension">The total number of bits each dimension of the Vector2 will take.</param>
	public static IntVector2 GetIntVector2ForNormalizedVector2(Vector2 value, int bitsPerDimension) {
		return new IntVector2(GetIntForNormalizedFloat(value.x, bitsPerDimension),
		                      GetIntForNormalizedFloat(value.y, bitsPerDimension));
	}

	/// <summary>
	/// Converts the given Vector2 into a rotation value represented in the range 0 to 360 (in degrees),
	/// and a magnitude as a uint value, and then stores this rotation
	/// and magnitude in a UIntVector2, using the given number of bits to represent the rotation and
	/// the magnitude.
	/// </summary>
	public static UIntVector2 GetUIntRotationMagnitudeForVector2(Vector2 value, float maxMagnitudeValue, int rotationBits, int magnitudeBits) {
		float magnitude = value.magnitude;
		// A zero vector has no direction; returning (0, 0) also avoids dividing by zero below.
		if (Mathf.Approximately(magnitude, 0)) {
			return new UIntVector2(0, 0);
		}

		return new UIntVector2(GetUIntRotationForNormalizedVector2(value / magnitude, rotationBits),
		                       GetUIntForFloat(magnitude, maxMagnitudeValue, magnitudeBits));
	}


	public static float GetFloatForUInt(uint value, int bits, float maxValue) {
		// Min caps float rounding at maxValue; 255 with 8 bits and max 360 gives exactly 360.
		return Mathf.Min(((float)value / ((1 << bits) - 1)) * maxValue, maxValue);
	}

	/// <summary>
	/// Converts the given uint rotation (represented in the range 0 to 360),
	/// and uint magnitude to its equivalent Vector2 with the given max magnitude.
	/// </summary>
	public static Vector2 GetVector2ForRotation(uint rotation, uint magnitude, float maxMagnitudeValue, int rotationBits, int magnitudeBits) {
		float normalizedRotation = GetFloatForUInt(rotation, rotationBits, rotationMaxValue);
		float normalizedMagnitude = GetFloatForUInt(magnitude, magnitudeBits, maxMagnitudeValue);
		float radians = normalizedRotation * Mathf.Deg2Rad;
		// Sin goes in x and cos in y, the inverse of the Acos(y) encoding.
		return new Vector2(Mathf.Sin(radians), Mathf.Cos(radians)) * normalizedMagnitude;
	}

	/// <summary>
	/// Converts the given uint rotation (represented in the range 0 to 360)
	/// to its equivalent normalized Vector2.
	/// </summary>
	public static Vector2 GetNormalizedVector2ForRotation(uint rotation, int rotationBits) {
		float normalizedRotation = GetFloatForUInt(rotation, rotationBits, rotationMaxValue);
		float radians = normalizedRotation * Mathf.Deg2Rad;
		return new Vector2(Mathf.Sin(radians), Mathf.Cos(radians));
	}

	/// <summary>
	/// Stores the given bool value at the given bit index and byte array.
	/// The size of the given byte array must be large enough to write the
	/// given bits at the given index.
	/// </summary>
	public static void Write(byte[] bytes, bool value, int index) {
		// Bits are numbered from the start of the array, least significant bit first within each
		// byte: index 10 is bit 2 of byte 1.
		int byteIndex = index >> 3;
		int bitIndex = index - (byteIndex << 3);

		if (value) {
			bytes[byteIndex] |= (byte)(1 << bitIndex);
		} else {
			// The bit is cleared as well as set, so a reused buffer keeps no stale bits.
			bytes[byteIndex] &= (byte)~(byte)(1 << bitIndex);
		}
	}

	/// <summary>
	/// Only the low byte of the char reaches the buffer; a char above 255 loses its high bits.
	/// </summary>
	public static void Write(byte[] bytes, char value, int index) {
		_converter.charValue0 = value;
		Write(bytes, _converter.byteValue0, index, 8);
	}

	/// <summary>
	/// Truncates the given char to the given bit size.
	/// </summary>
	public static void Write(byte[] bytes, char value, int index, int bits) {
		_converter.charValue0 = value;
		Write(bytes, _converter.byteValue0, index, bits);
	}

	/// <summary>
	/// Stores the given char value.
	/// If unicode is true, the char will be written using 16 bits,
	/// otherwise it will be written using 8 bits (as long as
	/// the value is less than 255).
	/// </summary>
	public static void Write(byte[] bytes, char value, int index, bool unicode) {
		if (unicode) {
			_converter.unicodeCharValue0 = value;
			Write(bytes, _converter.ushortValue0, index);
		} else {
			Write(bytes, value, index);
		}
	}

	public static void Write(byte[] bytes, sbyte value, int index) {
		_converter.sbyteValue0 = value;
		Write(bytes, _converter.byteValue0, index, 8);
	}

	public static void Write(byte[] bytes, sbyte value, int index, int bits, bool writeSign = true) {
		// A sign bit is used only when fewer than 8 bits are requested; a full 8 bit write stores
		// the two's complement byte as is. The sign bit counts toward bits, leaving bits - 1 for
		// the magnitude.
		bool writeValueAsInt = bits < 8;
		if (writeSign && writeValueAsInt) {
			Write(bytes, value < 0, index);
			bits--;
			index++;
		}

		if (value < 0) {
			// With a sign bit, or with writeSign false, only the magnitude is stored, so the
			// reader must use the same readSign setting.
			if (writeValueAsInt || !writeSign) {
				value = (sbyte)-value;
			}
		}

		_converter.sbyteValue0 = value;
		Write(bytes, _converter.byteValue0, index, bits);
	}

	public static void Write(byte[] bytes, byte value, int index) {
		Write(bytes, value, index, 8);
	}

	public static void Write(byte[] bytes, byte value, int index, int bits) {
		// Bits beyond 8 are ignored, so a larger request writes only 8.
		bits = Mathf.Min(bits, 8);

		// clear any existing set bits in our ulong converter
		_converter.ulongValue = 0;

		// upload the value into our converter
		_converter.byteValue0 = value;

		// Writes the low bits of the converter at index, one bit at a time.
		WriteConverterBits(bytes, index, bits);
	}

	public static void Write(byte[] bytes, short value, int index) {
		// Reinterprets the short as its unsigned bits so a full 16 bit write keeps two's
		// complement.
		_converter.shortValue0 = value;
		Write(bytes, _converter.ushortValue0, index, 16);
	}

	public static void Write(byte[] bytes, short value, int index, int bits, bool writeSign = true) {
		// Same sign layout as the sbyte overload, with 16 as the full width.
		bool writeValueAsInt = bits < 16;
		if (writeSign && writeValueAsInt) {
			Write(bytes, value < 0, index);
			bits--;
			index++;
		}

		if (value < 0) {
			if (writeValueAsInt || !writeSign) {
				value = (short)-value;
			}
		}

		_converter.shortValue0 = value;
		Write(bytes, _converter.ushortValue0, index, bits);
	}

	public static void Write(byte[] bytes, ushort value, int index) {
		Write(bytes, value, index, 16);
	}

	public static void Write(byte[] bytes, ushort value, int index, int bits) {
		// Bits beyond 16 are ignored.
		bits = Mathf.Min(bits, 16);

		// clear any existing set bits in our ulong converter
		_converter.ulongValue = 0;

		// upload the value into our converter
		_converter.ushortValue0 = value;

		WriteConverterBits(bytes, index, bits);
	}

	public static void Write(byte[] bytes, float value, int index) {
		// Stores the raw IEEE bits, always 32 of them.
		_converter.floatValue0 = value;
		Write(bytes, _converter.uintValue0, index);
	}

	/// <summary>
	/// Truncates the precision of the given float to our ulong converter
	/// and then stores the value.
	/// </summary>
	public static void Write(byte[] bytes, float value, int index, float maxValue, int bits, bool writeSign = true) {
		// At 32 bits or more the raw float is stored with no clamping or quantization, and
		// maxValue is not applied.
		if (bits >= 32) {
			Write(bytes, value, index);
			return;
		}

		if (writeSign) {
			// Clamped to plus or minus maxValue, then the sign bit, then the magnitude in bits -
			// 1. With -90, max 360 and 9 bits: sign 1, then round(90 / 360 * 255) = 64 in 8 bits.
			value = Mathf.Clamp(value, -maxValue, maxValue);
			Write(bytes, value < 0, index);
			bits--;
			index++;
		} else {
			// Without a sign bit, negative values are stored as 0.
			value = Mathf.Clamp(value, 0, maxValue);
		}

		// upload the value into our converter
		Write(bytes, GetUIntForFloat(value, maxValue, bits), index, bits);
	}

	/// <summary>
	/// Truncates the precision of the given normalized float to our ulong converter
	/// and then stores the value.
	/// </summary>
	public static void Write(byte[] bytes, float value, int index, int bits) {
		// Raw float at 32 bits or more; below that the value is treated as a 0..1 fraction.
		if (bits >= 32) {
			Write(bytes, value, index);
			return;
		}

		// clamp the value to make sure it is within bounds
		value = Mathf.Clamp(value, 0, 1);

		// upload the value into our converter
		Write(bytes, GetUIntForNormalizedFloat(value, bits), index, bits);
	}

	public static void Write(byte[] bytes, int value, int index) {
		// Reinterprets the int as uint so all 32 two's complement bits are stored.
		_converter.intValue0 = value;
		Write(bytes, _converter.uintValue0, index);
	}

	/// <summary>
	/// Writes the given int value to the byte array.
	/// </summary>
	/// <param name="bytes">The byte array to write to.</param>
	/// <param name="value">The int value to write to the byte array.</param>
	/// <param name="index">The bit index in the byte array to write the value to.</param>
	/// <param name="bits">The number of bits used to write the int.</param>
	/// <param name="writeSign">If set to <c>true</c>, the function
	/// will reserve 1 bit in the byte array for writing if the number is negative.</param>
	public static void Write(byte[] bytes, int value, int index, int bits, bool writeSign = true) {
		// A sign bit is used only below 32 bits; at full width the raw two's complement is
		// written.
		bool writeValueAsInt = bits < 32;
		if (writeSign && writeValueAsInt) {
			Write(bytes, value < 0, index);
			bits--;
			index++;
		}

		if (value < 0) {
			if (writeValueAsInt || !writeSign) {
				value = -value;
			}
		}

		// upload the value into our converter
		_converter.intValue0 = value;
		Write(bytes, _converter.uintValue0, index, bits);
	}

	public static void Write(byte[] bytes, uint value, int index) {
		Write(bytes, value, index, 32);
	}

	/// <summary>
	/// Writes the given uint value to the byte array.
	/// </summary>
	/// <param name="bytes">The byte array to write to.</param>
	/// <param name="value">The uint value to write to the byte array.</param>
	/// <param name="index">The bit index in the byte array to write the value to.</param>
	/// <param name="bits">The number of bits used to write the uint.</param>
	public static void Write(byte[] bytes, uint value, int index, int bits) {
		// Bits beyond 32 are ignored.
		bits = Mathf.Min(bits, 32);

		// clear any existing bits in our ulong converter
		_converter.ulongValue = 0;

		// upload the value into our converter
		_converter.uintValue0 = value;

		WriteConverterBits(bytes, index, bits);
	}

	public static void Write(byte[] bytes, long value, int index) {
		_converter.longValue = value;
		Write(bytes, _converter.ulongValue, index);
	}

	/// <summary>
	/// Writes the given long value to the byte array.
	/// </summary>
	/// <param name="bytes">The byte array to write to.</param>
	/// <param name="value">The long value to write to the byte array.</param>
	/// <param name="index">The bit index in the byte array to write the value to.</param>
	/// <param name="bits">The number of bits used to write the long.</param>
	/// <param name="writeSign">If set to <c>true</c>, the function
	/// will reserve 1 bit in the byte array for writing if the number is negative.</param>
	public static void Write(byte[] bytes, long value, int index, int bits, bool writeSign = true) {
		// A sign bit is used only below 64 bits, following the int overload.
		bool writeValueAsInt = bits < 64;
		if (writeSign && writeValueAsInt) {
			Write(bytes, value < 0, index);
			bits--;
			index++;
		}

		if (value < 0) {
			if (writeValueAsInt || !writeSign) {
				value = -value;
			}
		}

		// upload the value into our converter
		_converter.longValue = value;
		Write(bytes, _converter.ulongValue, index, bits);
	}

	public static void Write(byte[] bytes, ulong value, int index) {
		Write(bytes, value, index, 64);
	}

	/// <summary>
	/// Writes the given ulong value to the byte array.
	/// </summary>
	/// <param name="bytes">The byte array to write to.</param>
	/// <param name="value">The ulong value to write to the byte array.</param>
	/// <param name="index">The bit index in the byte array to write the value to.</param>
	/// <param name="bits">The number of bits used to write the ulong.</param>
	public static void Write(byte[] bytes, ulong value, int index, int bits) {
		// The converter is fully overwritten here, so it needs no clearing first.
		bits = Mathf.Min(bits, 64);

		// upload the value into our converter
		_converter.ulongValue = value;

		WriteConverterBits(bytes, index, bits);
	}

	/// <summary>
	/// Writes an array of bits to the given byte array.
	/// The size of the given byte array must be large enough to write the
	/// given bits at the given index.
	/// </summary>
	public static void Write(byte[] bytes, byte[] value, int index, int bits) {
		// Copies the first bits of value, least significant bit first, to the bit position index.
		// value must hold at least bits bits.
		for (int i = 0; i < bits; i++) {
			int bitIndex = index + i;
			int dstByteIndex = bitIndex >> 3;
			int dstBitIndex = bitIndex - (dstByteIndex << 3);

			int srcByteIndex = i >> 3;
			int srcBitIndex = i - (srcByteIndex << 3);
			int srcBitMask = 1 << srcBitIndex;

			if ((value[srcByteIndex] & srcBitMask) == srcBitMask) {
				bytes[dstByteIndex] |= (byte)(1 << dstBitIndex);
			} else {
				bytes[dstByteIndex] &= (byte)~(byte)(1 << dstBitIndex);
			}
		}
	}

	/// <summary>
	/// Stores the given string value, by writing each character in the string
	/// using 8 bits per character.
	/// </summary>
	public static void Write(byte[] bytes, string value, int index) {
		Write(bytes, value, index, false);
	}

	/// <summary>
	/// Stores the given string value, by writing each character in the string
	/// using 8 bits per character, if unicode is false, or 16 bits per character
	/// if unicode is true.
	/// </summary>
	public static void Write(byte[] bytes, string value, int index, bool unicode) {
		// A null or empty string is written as just the terminator, so it reads back as an empty
		// string.
		if (string.IsNullOrEmpty(value)) {
			Write(bytes, '\0', index, unicode);
			return;
		}

		// Characters are fixed width; 8 bits keeps only the low byte of each char.
		int charSize = unicode ? 16 : 8;

		for (int i = 0; i < value.Length; i++) {
			Write(bytes, value[i], index + i * charSize, unicode);
		}

		// The zero terminator marks the end, so the string takes (Length + 1) * charSize bits. A
		// string holding '\0' reads back cut short at it.
		Write(bytes, '\0', index + value.Length * charSize, unicode);
	}

	/// <summary>
	/// Stores a rotation value.
	/// </summary>
	/// <param name="rotation">The rotation (represented in the range 0 to 360) to write.</param>
	/// <param name="bytes">The byte array to write to.</param>
	/// <param name="index">The bit index into the byte array to write at.</param>
	/// <param name="bits">The number of bits to write the rotation with. The higher the bits, the larger the range of possible rotations (more accurate). The total number of rotations possible is given by 2 raised to the power of the given number of bits. For example, to represent 256 rotations, 8 bits (2^8 = 256) are needed.</param>
	/// <param name="writeSign">If set to <c>true</c> write sign. True by default.</param>
	public static void WriteRotation(byte[] bytes, float rotation, int index, int bits, bool writeSign = true) {
		// Uses the same sign layout as the float overload, so ReadRotation needs the same
		// writeSign setting.
		Write(bytes, rotation, index, rotationMaxValue, bits, writeSign);
	}

	/// <summary>
	/// Stores the Vector2 values as floats, and truncates their precision by only sending
	/// the given bits per dimension.
	/// </summary>
	/// <param name="value">The Vector2 to write.</param>
	/// <param name="index">The bit index into the byte array to write at.</param>
	/// <param name="bitsPerDimension">The number of bits to use per dimension (x and y). The higher the bits, the larger the range of values possible in each dimension (more accurate). The total number of values possible in each dimension is given by 2 raised to the power of the given number of bits. For example, to represent 256 integer values from -128 to +128, 8 bits (2^8 = 256) are needed.</param>
	/// <param name="maxDimensionValue">The maximum value each dimension (x or y) can have.</param>
	public static void Write(byte[] bytes, Vector2 value, int index, float maxDimensionValue, int bitsPerDimension, bool writeSign = true) {
		Write(bytes, value.x, index, maxDimensionValue, bitsPerDimension, writeSign);
		// y follows x after exactly bitsPerDimension bits; any sign bit is counted within each
		// dimension's bits.
		Write(bytes, value.y, index + bitsPerDimension, maxDimensionValue, bitsPerDimension, writeSign);
	}

	/// <summary>
	/// Writes the given normalized Vector2 to the byte array as a rotation (represented in the range 0 to 360),
	/// using the given number of bits.
	/// </summary>
	/// <param name="value">The normalized Vector2 to write.</param>
	/// <param name="index">The bit index into the byte array to write at.</param>
	/// <param name="rotationBits">The number of bits to write the rotation (computed from the Vector2) with.
	/// The higher the bits, the larger the range of possible rotations (more accurate).
	/// The total number of rotations possible is given by 2 raised to the power of the given
	/// number of bits. For example, to represent 256 rotations, 8 bits (2^8 = 256) are needed.</param>
	public static void Write(byte[] bytes, Vector2 value, int index, int rotationBits) {
		// Expects a unit vector, since the angle comes from Acos(y) without normalizing.
		Write(bytes, GetUIntRotationForNormalizedVector2(value, rotationBits), index, rotationBits);
	}

	/// <summary>
	/// Computes the rotation of the Vector2 and stores it as a uint using the given number of bits for
	/// the rotation. It computes the magnitude of the Vector2 and stores it as a uint using
	/// the given number of bits for the magnitude. It then stores these two values as a UIntVector2
	/// and returns it.
	/// </summary>
	/// <param name="value">The Vector2 to write.</param>
	/// <param name="index">The bit index into the byte array to write at.</param>
	/// <param name="rotationBits">The number of bits to write the rotation (computed from the Vector2) with.
	/// The higher the bits, the larger the range of possible rotations (more accurate).
	/// The total number of rotations possible is given by 2 raised to the power of the given
	/// number of bits. For example, to represent 256 rotations, 8 bits (2^8 = 256) are needed.</param>
	/// <param name="magnitudeBits">The number of bits to write the magnitude (computed from the Vector2) with.
	/// The higher the bits, the larger the magnitude of the vector, the larger the range of possible
	/// values each dimension (x or y) can have.
	/// The total number of values possible is given by 2 raised to the power of the given
	/// number of bits. For example, to represent 256 distinct values, 8 bits (2^8 = 256) are needed.</param>
	/// <param name="maxMagnitudeValue">The maximum magnitude of the given Vector2.</param>
	public static void Write(byte[] bytes, Vector2 value, int index, float maxMagnitudeValue, int rotationBits, int magnitudeBits) {
		UIntVector2 rotationMagnitude = GetUIntRotationMagnitudeForVector2(value, maxMagnitudeValue, rotationBits, magnitudeBits);
		// Rotation first, then magnitude, both unsigned; ReadDirection reads them in this order
		// with no sign bits.
		Write(bytes, rotationMagnitude.x, index, rotationBits);
		Write(bytes, rotationMagnitude.y, index + rotationBits, magnitudeBits);
	}


	/// <summary>
	/// Shifts the bits in the given byte array by the given number of bits to the right
	/// (thereby increasing the number, the equivalent of multiplying by 2^shift).
	/// The bits that are overflowed from the end of the array are simply discarded,
	/// the given byte array is therefore kept at a fixed size.
	/// </summary>
	/// <param name="bits">The number of bits in the byte array that contain valid set/not-set data.</param>
	/// <param name="shiftBits">The number of bits to shift all of the bits by.</param>
	public static void Shift(byte[] bytes, int bits, int shiftBits) {
		// exit early
		if (shiftBits <= 0) { return; }

		// Walks from the highest bit down so each source bit is copied before a lower bit lands on
		// it. bytes must hold bits + shiftBits bits.
		for (int i = bits - 1; i >= 0; i--) {
			int destI = shiftBits + i;
			int destByteIndex = destI >> 3;
			int destBitIndex = destI - (destByteIndex << 3);
			int srcByteIndex = i >> 3;
			int srcBitIndex = i - (srcByteIndex << 3);
			int mask = 1 << srcBitIndex;
			if ((bytes[srcByteIndex] & mask) == mask) {
				bytes[destByteIndex] |= (byte)(1 << destBitIndex);
			} else {
				bytes[destByteIndex] &= (byte)~(byte)(1 << destBitIndex);
			}
		}
	}

	/// <summary>
	/// Reads a bool value at the given bit index in the byte array.
	/// </summary>
	public static bool ReadBool(byte[] bytes, int index) {
		// Same layout as Write(bool): byte index >> 3, bit index & 7.
		int byteIndex = index >> 3;
		int bitIndex = index - (byteIndex << 3);
		int bitMask = 1 << bitIndex;
		return (bytes[byteIndex] & bitMask) == bitMask;
	}

	/// <summary>
	/// Reads a char value at the given bit index in the byte array assuming the char
	/// was written using 8 bits.
	/// </summary>
	public static char ReadChar(byte[] bytes, int index) {
		// Only the low 8 bits are set, so the char is 0..255.
		ReadConverterBits(bytes, index, 8);
		return _converter.charValue0;
	}

	/// <summary>
	/// Reads a char value at the given bit index in the byte array.
	/// </summary>
	public static char ReadChar(byte[] bytes, int index, bool unicode) {
		if (unicode) {
			ReadConverterBits(bytes, index, 16);
			return _converter.unicodeCharValue0;
		}
		return ReadChar(bytes, index);
	}

	/// <summary>
	/// Reads a char value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static char ReadChar(byte[] bytes, int index, int bits) {
		ReadMax8(bytes, index, bits);
		return _converter.charValue0;
	}

	/// <summary>
	/// Reads a sbyte value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static sbyte ReadSByte(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 8);
		return _converter.sbyteValue0;
	}

	/// <summary>
	/// Reads a sbyte value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static sbyte ReadSByte(byte[] bytes, int index, int bits, bool readSign = true) {
		// Mirrors the write layout: at full width the raw two's complement byte is used, and it is
		// only negated as a magnitude when readSign is false.
		bool readValueAsInt = bits >= 8;
		bool isNegative;
		if (readValueAsInt) {
			ReadConverterBits(bytes, index, 8);
			isNegative = !readSign && _converter.sbyteValue0 < 0;
		} else if (readSign) {
			// The sign bit comes first and the magnitude follows in bits - 1.
			isNegative = ReadBool(bytes, index);
			ReadConverterBits(bytes, index + 1, bits - 1);
		} else {
			isNegative = false;
			ReadConverterBits(bytes, index, bits);
		}

		if (isNegative) {
			return (sbyte)-_converter.sbyteValue0;
		}

		return _converter.sbyteValue0;
	}

	/// <summary>
	/// Reads a byte value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static byte ReadByte(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 8);
		return _converter.byteValue0;
	}

	/// <summary>
	/// Reads a byte value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static byte ReadByte(byte[] bytes, int index, int bits) {
		ReadMax8(bytes, index, bits);
		return _converter.byteValue0;
	}

	/// <summary>
	/// Reads a short value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static short ReadShort(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 16);
		return _converter.shortValue0;
	}

	/// <summary>
	/// Reads a short value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static short ReadShort(byte[] bytes, int index, int bits, bool readSign = true) {
		// Same layout as the sbyte reader, with 16 as the full width.
		bool readValueAsInt = bits >= 16;
		bool isNegative;
		if (readValueAsInt) {
			ReadConverterBits(bytes, index, 16);
			isNegative = !readSign && _converter.shortValue0 < 0;
		} else if (readSign) {
			isNegative = ReadBool(bytes, index);
			ReadConverterBits(bytes, index + 1, bits - 1);
		} else {
			isNegative = false;
			ReadConverterBits(bytes, index, bits);
		}

		if (isNegative) {
			return (short)-_converter.shortValue0;
		}

		return _converter.shortValue0;
	}

	/// <summary>
	/// Reads a ushort value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static ushort ReadUShort(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 16);
		return _converter.ushortValue0;
	}

	/// <summary>
	/// Reads a ushort value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static ushort ReadUShort(byte[] bytes, int index, int bits) {
		ReadMax16(bytes, index, bits);
		return _converter.ushortValue0;
	}

	/// <summary>
	/// Reads a float value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static float ReadFloat(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 32);
		return _converter.floatValue0;
	}

	/// <summary>
	/// Reads a float value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static float ReadFloat(byte[] bytes, int index, float maxValue, int bits, bool readSign = true) {
		// At 32 bits the raw float is read, and maxValue only caps it.
		if (bits >= 32) {
			ReadConverterBits(bytes, index, 32);
			if (!readSign && _converter.floatValue0 < 0) {
				return Mathf.Min(-_converter.floatValue0, maxValue);
			}
			return Mathf.Min(_converter.floatValue0, maxValue);
		}

		bool isNegative;
		if (readSign) {
			// The sign bit counts toward bits, as on the write side.
			bits--;
			isNegative = ReadBool(bytes, index);
			ReadConverterBits(bytes, index + 1, bits);
		} else {
			isNegative = false;
			ReadConverterBits(bytes, index, bits);
		}

		// normalize the ulong value to the original float
		float floatValue = (((float)_converter.uintValue0) / ((1 << bits) - 1)) * maxValue;
		floatValue = Mathf.Min(floatValue, maxValue);
		return isNegative ? -floatValue : floatValue;
	}

	/// <summary>
	/// Reads an int value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static int ReadInt(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 32);
		return _converter.intValue0;
	}

	/// <summary>
	/// Reads an int value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static int ReadInt(byte[] bytes, int index, int bits, bool readSign = true) {
		// Same layout as the sbyte reader, with 32 as the full width.
		bool readValueAsInt = bits >= 32;
		bool isNegative;
		if (readValueAsInt) {
			ReadConverterBits(bytes, index, 32);
			isNegative = !readSign && _converter.intValue0 < 0;
		} else if (readSign) {
			isNegative = ReadBool(bytes, index);
			ReadConverterBits(bytes, index + 1, bits - 1);
		} else {
			isNegative = false;
			ReadConverterBits(bytes, index, bits);
		}

		if (isNegative) {
			return -_converter.intValue0;
		}

		return _converter.intValue0;
	}

	/// <summary>
	/// Reads a uint value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static uint ReadUInt(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 32);
		return _converter.uintValue0;
	}

	/// <summary>
	/// Reads a uint value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static uint ReadUInt(byte[] bytes, int index, int bits) {
		ReadMax32(bytes, index, bits);
		return _converter.uintValue0;
	}

	/// <summary>
	/// Reads a long value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static long ReadLong(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 64);
		return _converter.longValue;
	}

	/// <summary>
	/// Reads a long value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static long ReadLong(byte[] bytes, int index, int bits, bool readSign = true) {
		// Same layout as the sbyte reader, with 64 as the full width.
		bool readValueAsLong = bits >= 64;
		bool isNegative;
		if (readValueAsLong) {
			ReadConverterBits(bytes, index, 64);
			isNegative = !readSign && _converter.longValue < 0;
		} else if (readSign) {
			isNegative = ReadBool(bytes, index);
			ReadConverterBits(bytes, index + 1, bits - 1);
		} else {
			isNegative = false;
			ReadConverterBits(bytes, index, bits);
		}

		if (isNegative) {
			return -_converter.longValue;
		}

		return _converter.longValue;
	}

	/// <summary>
	/// Reads a ulong value at the given bit index in the byte array assuming
	/// the value was written with full bits.
	/// </summary>
	public static ulong ReadULong(byte[] bytes, int index) {
		ReadConverterBits(bytes, index, 64);
		return _converter.ulongValue;
	}

	/// <summary>
	/// Reads a ulong value at the given bit index in the byte array
	/// using the given number of bits.
	/// </summary>
	public static ulong ReadULong(byte[] bytes, int index, int bits) {
		ReadMax64(bytes, index, bits);
		return _converter.ulongValue;
	}

	/// <summary>
	/// Reads a string value at the given bit index in the byte array
	/// using an 8 bits per character.
	/// </summary>
	public static string ReadString(byte[] bytes, int index) {
		return ReadString(bytes, index, false);
	}

	/// <summary>
	/// Reads a string value at the given bit index in the byte array
	/// using the 8 or 16 bits per character depending on the given unicode flag.
	/// </summary>
	public static string ReadString(byte[] bytes, int index, bool unicode) {
		string str = "";
		int charSize = unicode ? 16 : 8;
		// Reads until a zero char; a buffer with no terminator runs past its end and throws.
		for (int i = index; ; i += charSize) {
			char c = ReadChar(bytes, i, unicode);
			if (c == '\0') {
				break;
			} else {
				str += c.ToString();
			}
		}
		return str;
	}

	/// <summary>
	/// Reads a rotation value (represented in the range 0 to 360).
	/// </summary>
	/// <param name="bytes">The byte array to read from.</param>
	/// <param name="index">The bit index into the byte array to read from.</param>
	/// <param name="rotationBits">The number of bits to read.</param>
	/// <param name="readSign">If set to <c>true</c> read sign. True by default.</param>
	public static float ReadRotation(byte[] bytes, int index, int rotationBits, bool readSign = true) {
		return ReadFloat(bytes, index, rotationMaxValue, rotationBits, readSign);
	}

	/// <summary>
	/// Reads a float value at the given bit index in the byte array
	/// using the given number of bits per dimension for the Vector2.
	/// </summary>
	public static Vector2 ReadVector2(byte[] bytes, int index, float maxDimensionValue, int bitsPerDimension, bool readSign = true) {
		return new Vector2(ReadFloat(bytes, index, maxDimensionValue, bitsPerDimension, readSign),
		                   ReadFloat(bytes, index + bitsPerDimension, maxDimensionValue, bitsPerDimension, readSign));
	}

	/// <summary>
	/// Reads a direction represented by a normalized Vector2 and a magnitude float,
	/// that is stored into a rotation which is represented in the range 0 to 360,
	/// and a magnitude value.
	/// </summary>
	public static Vector2 ReadDirection(byte[] bytes, int index, float maxMagnitudeValue, int rotationBits, int magnitudeBits) {
		// Rotation and magnitude are read unsigned, matching the rotation-magnitude Write.
		float rotation = ReadFloat(bytes, index, rotationMaxValue, rotationBits, false);
		float magnitude = ReadFloat(bytes, index + rotationBits, maxMagnitudeValue, magnitudeBits, false);

		float radians = rotation * Mathf.Deg2Rad;
		return new Vector2(Mathf.Sin(radians), Mathf.Cos(radians)) * magnitude;
	}

	/// <summary>
	/// Reads a normalized Vector2 stored as a rotation represented in the range 0 to 360 at the given
	/// bit index in the byte array.
	/// </summary>
	public static Vector2 ReadNormalizedDirection(byte[] bytes, int index, int rotationBits) {
		float rotation = ReadFloat(bytes, index, rotationMaxValue, rotationBits, false);
		float radians = rotation * Mathf.Deg2Rad;
		return new Vector2(Mathf.Sin(radians), Mathf.Cos(radians));
	}

	private static void WriteConverterBits(byte[] bytes, int index, int bits) {
		// Bit i of the converter's 64 bits goes to buffer bit index + i, least significant first.
		for (int i = 0; i < bits; i++) {
			int byteIndex = index + i;
			int bitIndex = byteIndex >> 3;
			int bitMaskIndex = byteIndex - (bitIndex << 3);
			ulong bitMask = (ulong)1 << i;

			if ((_converter.ulongValue & bitMask) == bitMask) {
				bytes[bitIndex] |= (byte)(1 << bitMaskIndex);
			} else {
				// Clears the target bit too, so the write fully replaces what was there.
				bytes[bitIndex] &= (byte)~(byte)(1 << bitMaskIndex);
			}
		}
	}

	private static void ReadMax8(byte[] bytes, int index, int bits) {
		bits = Mathf.Min(bits, 8);
		ReadConverterBits(bytes, index, bits);
	}

	private static void ReadMax16(byte[] bytes, int index, int bits) {
		bits = Mathf.Min(bits, 16);
		ReadConverterBits(bytes, index, bits);
	}

	private static void ReadMax32(byte[] bytes, int index, int bits) {
		bits = Mathf.Min(bits, 32);
		ReadConverterBits(bytes, index, bits);
	}

	private static void ReadMax64(byte[] bytes, int index, int bits) {
		bits = Mathf.Min(bits, 64);
		ReadConverterBits(bytes, index, bits);
	}

	/// <summary>
	/// Clearing first means bits above the read width are zero, so short reads give unsigned
	/// values.
	/// </summary>
	private static void ReadConverterBits(byte[] bytes, int index, int bits) {
		// clear any existing set bits in our ulong converter
		_converter.ulongValue = 0;

		for (int i = 0; i < bits; i++) {
			int byteIndex = index + i;
			int bitIndex = byteIndex >> 3;
			int bitMaskIndex = byteIndex - (bitIndex << 3);
			int bitMask = 1 << bitMaskIndex;

			if ((bytes[bitIndex] & bitMask) == bitMask) {
				// The shift is done in ulong so reads of up to 64 bits land in the right place.
				_converter.ulongValue |= (ulong)(1) << i;
			}
		}
	}
}
