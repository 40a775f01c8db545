// Stand-in for the Ascii85 snippet: static Encode/Decode handing on to SimpleBase's Base85.Ascii85.
using SimpleBase;

public static class Ascii85
{
	public static string Encode(byte[] data)
	{
		return Base85.Ascii85.Encode(data);
	}

	/// <summary>
	/// Accepts the text with or without the "&lt;~" "~&gt;" markers.
	/// </summary>
	static string StripMarks(string text)
	{
		text = text.Trim();
		if (text.StartsWith("<~") && text.EndsWith("~>")) {
			text = text.Substring(2, text.Length - 4);
		}
		return text;
	}

	public static byte[] Decode(string text)
	{
		return Base85.Ascii85.Decode(StripMarks(text));
	}
}
