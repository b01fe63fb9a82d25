/// <summary>
/// Converts primitive values to and from raw bytes through one shared static _converter. Writing
/// sets a typed field on it and copies its byteValue fields into the array starting at start.
/// Reading fills those byte fields from the array and returns the typed field. Each method depends
/// on its set-then-copy pair running without another call in between, because every method uses the
/// same static value. Bool and byte skip the converter and use a single array element.
/// </summary>
public static class ByteConverter {
	#region Writing
	/// <summary>
	/// 64-bit types fill bytes start through start + 7, so the array needs at least start + 8
	/// elements.
	/// </summary>
	public static void WriteBytes(byte[] bytes, int start, long value) {
		_converter.longValue = value;
		AddBytes64ToArray(bytes, start);
	}
	public static void WriteBytes(byte[] bytes, int start, ulong value) {
		_converter.ulongValue = value;
		AddBytes64ToArray(bytes, start);
	}
	public static void WriteBytes(byte[] bytes, int start, double value) {
		_converter.doubleValue = value;
		AddBytes64ToArray(bytes, start);
	}
		
	/// <summary>
	/// 32-bit types fill bytes start through start + 3.
	/// </summary>
	public static void WriteBytes(byte[] bytes, int start, int value) {
		_converter.intValue0 = value;
		AddBytes32ToArray(bytes, start);
	}
	public static void WriteBytes(byte[] bytes, int start, uint value) {
		_converter.uintValue0 = value;
		AddBytes32ToArray(bytes, start);
	}
	public static void WriteBytes(byte[] bytes, int start, float value) {
		_converter.floatValue0 = value;
		AddBytes32ToArray(bytes, start);
	}

	/// <summary>
	/// 16-bit types, char included, fill bytes start and start + 1.
	/// </summary>
	public static void WriteBytes(byte[] bytes, int start, short value) {
		_converter.shortValue0 = value;
		AddBytes16ToArray(bytes, start);
	}
	public static void WriteBytes(byte[] bytes, int start, ushort value) {
		_converter.ushortValue0 = value;
		AddBytes16ToArray(bytes, start);
	}
	public static void WriteBytes(byte[] bytes, int start, char value) {
		_converter.charValue0 = value;
		AddBytes16ToArray(bytes, start);
	}
		
	/// <summary>
	/// Stored as 1 or 0 in one byte. ReadBool treats any nonzero byte as true.
	/// </summary>
	public static void WriteBytes(byte[] bytes, int start, bool value) {
		bytes[start] = value ? (byte)1 : (byte)0;
	}
	public static void WriteBytes(byte[] bytes, int start, byte value) {
		bytes[start] = value;
	}
	#endregion
	#region Reading
	/// <summary>
	/// Reading reverses the copy: the array bytes go into the converter's byte fields, and the
	/// typed field is returned.
	/// </summary>
	public static long ReadInt64(byte[] bytes, int start) {
		ExtractBytes64(bytes, start);
		return _converter.longValue;
	}
	public static ulong ReadUInt64(byte[] bytes, int start) {
		ExtractBytes64(bytes, start);
		return _converter.ulongValue;
	}
	public static double ReadDouble(byte[] bytes, int start) {
		ExtractBytes64(bytes, start);
		return _converter.doubleValue;
	}

	public static int ReadInt32(byte[] bytes, int start) {
		ExtractBytes32(bytes, start);
		return _converter.intValue0;
	}
	public static uint ReadUInt32(byte[] bytes, int start) {
		ExtractBytes32(bytes, start);
		return _converter.uintValue0;
	}
	public static float ReadSingle(byte[] bytes, int start) {
		ExtractBytes32(bytes, start);
		return _converter.floatValue0;
	}

	public static short ReadInt16(byte[] bytes, int start) {
		ExtractBytes16(bytes, start);
		return _converter.shortValue0;
	}
	public static ushort ReadUInt16(byte[] bytes, int start) {
		ExtractBytes16(bytes, start);
		return _converter.ushortValue0;
	}
	public static char ReadChar(byte[] bytes, int start) {
		ExtractBytes16(bytes, start);
		return _converter.charValue0;
	}

	public static bool ReadBool(byte[] bytes, int start) {
		return bytes[start] != 0;
	}
	public static byte ReadByte(byte[] bytes, int start) {
		return bytes[start];
	}
	#endregion

	/// <summary>
	/// Shared scratch value that every conversion writes first and then reads.
	/// </summary>
	static TypeConverter _converter;

	/// <summary>
	/// Array byte i receives byteValue i, so the array holds the bytes in the converter's field
	/// order.
	/// </summary>
	static void AddBytes64ToArray(byte[] bytes, int start) {
		bytes[start] = _converter.byteValue0;
		bytes[start + 1] = _converter.byteValue1;
		bytes[start + 2] = _converter.byteValue2;
		bytes[start + 3] = _converter.byteValue3;
		bytes[start + 4] = _converter.byteValue4;
		bytes[start + 5] = _converter.byteValue5;
		bytes[start + 6] = _converter.byteValue6;
		bytes[start + 7] = _converter.byteValue7;
	}

	static void AddBytes32ToArray(byte[] bytes, int start) {
		bytes[start] = _converter.byteValue0;
		bytes[start + 1] = _converter.byteValue1;
		bytes[start + 2] = _converter.byteValue2;
		bytes[start + 3] = _converter.byteValue3;
	}

	static void AddBytes16ToArray(byte[] bytes, int start) {
		bytes[start] = _converter.byteValue0;
		bytes[start + 1] = _converter.byteValue1;
	}

	static void ExtractBytes64(byte[] bytes, int start) {
		_converter.byteValue0 = bytes[start];
		_converter.byteValue1 = bytes[start + 1];
		_converter.byteValue2 = bytes[start + 2];
		_converter.byteValue3 = bytes[start + 3];
		_converter.byteValue4 = bytes[start + 4];
		_converter.byteValue5 = bytes[start + 5];
		_converter.byteValue6 = bytes[start + 6];
		_converter.byteValue7 = bytes[start + 7];
	}

	static void ExtractBytes32(byte[] bytes, int start) {
		_converter.byteValue0 = bytes[start];
		_converter.byteValue1 = bytes[start + 1];
		_converter.byteValue2 = bytes[start + 2];
		_converter.byteValue3 = bytes[start + 3];
	}

	static void ExtractBytes16(byte[] bytes, int start) {
		_converter.byteValue0 = bytes[start];
		_converter.byteValue1 = bytes[start + 1];
	}
}
