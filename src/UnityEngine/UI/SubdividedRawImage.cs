namespace UnityEngine.UI
{
	/// <summary>
	/// A raw image drawn as a grid of quads, so that a material can bend it (the genie effect).
	/// The garden's copy holds the whole implementation.
	/// </summary>
	public class SubdividedRawImage : GardenSubdividedRawImage
	{
	}
}
