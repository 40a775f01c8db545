/*
 * Serializable data holders for bitmap font setup: one item per font, holding the font asset,
 * material, channel and metric offsets. A ScriptableObject asset groups these items with a channel
 * list, an atlas texture and a split tag.
 */
using UnityEngine;
using TMPro;

namespace DriftwoodIsland {
	[System.Serializable]
	public class BitmapFontItem {
		public TMP_FontAsset font;
		public Material material;
		public string channel;
		public int spacing;
		public int charOffset;
		public int baseLine;
		public int ascender;
		public int descender;
		public bool convertToComplex;
		public bool updateMaterial = true;
		public int pointSize = 10;
	}
	
	[System.Serializable]
	public class BitmapFontSettings : ScriptableObject {
		[SerializeField]
		public int numFonts;
		[SerializeField]
		public string[] channels;

		[SerializeField]
		public BitmapFontItem[] items;
		public Texture2D atlas;
		[SerializeField]
		public string splitTag = "_";
	}

}
