/*
 * Packs a font style into a colour for a font shader. A style is resolved against the named styles
 * in a ComplexFontData asset, and its swatch indices are written into colour channels. FontManager
 * exposes the data of the first awakened instance statically; its GetShaderColor returns black
 * when there is no instance or no data.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ComplexFontSwatch {
	public string id;
	public Color color;
}

[System.Serializable]
public class ComplexFontColor {
	public string style_id;
	public FontColorEffect effect;
	public string mainSwatch;
	public string effectSwatch;
}

[System.Serializable]
public class ComplexFontData : ScriptableObject {
	public Shader shader;
	public List<ComplexFontSwatch> swatches = new List<ComplexFontSwatch>();
	public List<ComplexFontColor> styles = new List<ComplexFontColor>();

	public Color GetShaderColor(ComplexFontColor STYLE) {
		if (STYLE == null) {
			return Color.black;
		}

		ComplexFontColor styleFinal = null;

		// get style
		if (STYLE.style_id != null) {
			// A registered style with the same style_id replaces the passed one; with no match or
			// no id, the passed style is used as given.
			styleFinal = styles.Find(T => T.style_id == STYLE.style_id);
		}

		if (styleFinal == null) {
			styleFinal = STYLE;
		}

		// start colors
		// swatch R channel
		int swatchMain = swatches.FindIndex(T => T.id == styleFinal.mainSwatch);

		// An unknown swatch id falls back to index 0, so swatches needs at least one entry for the
		// lookup below.
		if (swatchMain < 0) {
			swatchMain = 0;
		}

		// swatch G/B
		int swatchEffect = swatches.FindIndex(T => T.id == styleFinal.effectSwatch);

		if (swatchEffect < 0) {
			swatchEffect = 0;
		}

		// give swatch base color
		Color32 colorReturn = new Color32((byte)swatchMain, 0, 0, (byte)Mathf.RoundToInt(swatches[swatchMain].color.a * 255f));

		// give swatch effect color
		switch (styleFinal.effect) {
			case FontColorEffect.OUTLINE:
				colorReturn.g = (byte)swatchEffect;
				break;
			case FontColorEffect.SHADOW:
				colorReturn.b = (byte)swatchEffect;
				break;
		}

		// done
		return colorReturn;
	}
}

[ExecuteInEditMode]
public class FontManager : MonoBehaviour {
	[SerializeField] public ComplexFontData data;
	private static FontManager instance;

	private void Awake() {
		if (instance != null) {
			return;
		}

		instance = this;
	}

	public static ComplexFontData Data {
		get {
			return instance.data;
		}
	}

	public static Color GetShaderColor(ComplexFontColor COLOR) {
		if (instance == null || instance.data == null) {
			return Color.black;
		}

		return instance.data.GetShaderColor(COLOR);
	}
}
