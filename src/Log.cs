/*
 * Static logging entry points in colour-named and extension-method overloads, alongside private
 * converters between integers, hex strings and colours.
 */
using UnityEngine;
using System.Globalization;

public static class Log {
	public static void red(object TEXT) {
	}

	public static void red(object TAG, params object[] ARGS) {
	}

	public static void blue(object TEXT) {
	}

	public static void blue(object TEXT, params object[] ARGS) {
	}

	public static void green(object TEXT) {
	}

	public static void green(object TEXT, params object[] ARGS) {
	}

	public static void yellow(object TEXT) {
	}

	public static void yellow(object TEXT, params object[] ARGS) {
	}

	public static void log(this Color c, object TEXT, params object[] ARGS) {
	}

	public static void log(this Color c, object TAG) {
	}

	public static void log(this object obj, object TEXT) {
	}

	public static void log(this object obj, object TEXT, params object[] ARGS) {
	}

	private static string IntToHex(int val) {
		// Pads to at least six uppercase hex digits, so 255 gives 0000FF; a negative value gives
		// eight digits.
		return val.ToString("X6");
	}

	private static int HexToInt(string str) {
		return int.Parse(str, NumberStyles.HexNumber);
	}

	private static string ColorToHex(Color32 color) {
		string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");

		return hex;
	}

	private static Color HexToColor(string hex) {
		// Reads three two-digit hex pairs as red, green and blue with full alpha, so "FF8000"
		// gives (255, 128, 0, 255). A string shorter than six characters throws.
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

		return new Color32(r, g, b, 255);
	}
}
