/*
 * Shows a snapshot texture on a subdivided raw image and animates a shader toward a screen point
 * by tweening _Progress from 0 to 1 over 0.3 seconds. Afterwards it releases the texture and
 * returns to the "views" pool. EffectsView fills Texture through ITempTexture, and Animate is then
 * called with the target point.
 */
using UnityEngine;
using System;
using DriftwoodIsland;
using PathologicalGames;
using DG.Tweening;
using UI;
using UnityEngine.UI;
using DOTween = DG.Tweening.DOTween;

[ExecuteInEditMode]
[RequireComponent (typeof (RectTransform))]
public class GenieEffect : MonoBehaviour, ITempTexture
{
	[SerializeField] private SubdividedRawImage graphic;
	[SerializeField] private Material sourceMaterial;
	private Material mat;
	[NonSerialized] [HideInInspector] RectTransform _rectTransform;
	
	void Awake ()
	{
		_rectTransform = GetComponent<RectTransform>();
		// Each instance has its own material copy, so its _Target and _Progress values don't reach
		// other instances.
		mat = new Material(sourceMaterial);
		graphic.material = mat; 
	}

	public void Animate(Vector2 TARGET_SCREEN)
	{
		mat.SetVector("_Target", new Vector4(TARGET_SCREEN.x, TARGET_SCREEN.y, 0, 0));
		float d = .3f;
		mat.SetFloat("_Progress", 0);
		// On completion the tween calls Destroy, which despawns this object rather than destroying
		// it.
		mat.DOFloat(1.0f, "_Progress", d).SetEase(Ease.InSine).OnComplete(Destroy);
	}

	
	//ITEMPTexture
	
	public RenderTexture Texture
	{
		get { return graphic.texture as RenderTexture; }
		set
		{
			Clear();
			graphic.texture = value;
		}
	}

	public RectTransform rectTransform
	{
		get { return _rectTransform; }
	}

	public bool Visibility
	{
		get { return graphic.enabled; }
		set { graphic.enabled = value; }
	}

	void Clear()
	{
		if (graphic.texture != null)
		{
			var texture = graphic.texture as RenderTexture;
			texture.DiscardContents();
			texture.Release();
			graphic.texture = null;
		}
	}
	
	public void Destroy()
	{
		// Kills tweens on the material before despawning, so a reused instance starts without
		// leftover tweens.
		DOTween.Kill(mat);
		Clear();
		if(PoolManager.Pools != null)
			PoolManager.Pools["views"].Despawn(transform);
	}
}
