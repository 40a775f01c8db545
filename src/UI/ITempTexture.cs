using UnityEngine;

namespace UI
{
	/// <summary>
	/// A view that shows a temporary render texture, such as a snapshot that EffectsView takes of
	/// another view and lays over it.
	/// </summary>
	public interface ITempTexture
	{
		RenderTexture Texture { get; set; }
		RectTransform rectTransform { get; }
		bool Visibility { get; set; }
	}
}
