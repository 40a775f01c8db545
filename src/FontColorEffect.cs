/// <summary>
/// The effect of a font style (ComplexFontColor.effect): its effect swatch is drawn as an
/// outline or as a shadow.
/// </summary>
public enum FontColorEffect
{
	OUTLINE,
	SHADOW
}
