/*
 * Shows a garden button with a speech bubble only once the game is ready and the world has the
 * garden enabled, then loops a pop-in, pop-out bubble animation. Clicking plays a sound and opens
 * the garden dialog, unless the tutorial check refuses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland;
using DG.Tweening;
using System.Collections;
using DriftwoodIsland.Data;

public class GardenButton : MonoBehaviour {
	[SerializeField]
	private UnityEngine.UI.Button button;
	[SerializeField]
	private RectTransform bubble;

	[NonSerialized]
    public RectTransform rectTransform;

    private Sequence bubbleAnim = null;

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened button.
	/// </summary>
	public static GardenButton instance = null;

	private void Awake()
	{
		GardenButton.instance = this;
		this.rectTransform = (this.transform as RectTransform);

		// Both are hidden until Start finds the garden available.
		this.button.gameObject.SetActive(false);
		this.bubble.gameObject.SetActive(false);
	}

    private bool CheckValidity()
    {
		return Game.IsReady && Collection.GameData.World.UseGarden;
    }

    private IEnumerator Start()
    {
		// WaitUntil rechecks the condition once per frame until both the game and the garden
		// setting allow it.
		yield return new WaitUntil(CheckValidity);

		this.button.gameObject.SetActive(true);
		this.bubble.gameObject.SetActive(true);

		this.bubble.localScale = Vector3.zero;

		// One cycle is a 5 s pause, a 1.3 s elastic grow, a 4 s hold and a 0.4 s shrink, 10.7 s in
		// all; SetLoops(-1) repeats it endlessly.
		this.bubbleAnim = DOTween.Sequence();
        this.bubbleAnim.AppendInterval(5);
        this.bubbleAnim.Append(this.bubble.DOScale(Vector3.one, 1.3f).SetEase(Ease.OutElastic));
        this.bubbleAnim.AppendInterval(4);
		this.bubbleAnim.Append(this.bubble.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InBack));
		this.bubbleAnim.SetLoops(-1);
        this.bubbleAnim.Play();
		yield break;
	}

	public void OnClick()
	{
        // Returns early without playing the click sound when the tutorial does not allow opening.
        if (!Game.Instance.TutorialCanOpen("buyer_pack"))
        {
			return;
        }
		AudioController.Play("button_click");
		DialogGarden.instance.Show();
	}
}
