/*
 * Converts between bit widths and the values they can hold.
 */
using UnityEngine;

public static class BitUtilities {
	public static int GetMaxValueForBits(int bits) {
		return (1 << bits) - 1;
	}

	public static int GetBitsForValue(this int value) {
		if (value <= 0) { return 1; }
		// Example: 5 gives floor(2.32 + 1) = 3 bits; zero or negative gives 1.
		return Mathf.FloorToInt(Mathf.Log(value, 2) + 1);
	}
}
