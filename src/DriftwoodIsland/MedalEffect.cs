/*
 * Each time the object is enabled: after delay, fades the canvas group in and slides a masked
 * shine image from one shine-width left of the medal across its width. Then it switches the mask
 * and shine off.
 */
using System.Collections;
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class MedalEffect : MonoBehaviour
	{
		[SerializeField] protected Image medal;
		[SerializeField] protected Mask mask;
		[SerializeField] protected Image shine;
		[SerializeField] protected CanvasGroup canvasGroup;
		[SerializeField] protected float delay;
		[SerializeField] protected float duration = .5f;
		
		private void OnEnable()
		{
			StartCoroutine(AnimateMedal());
		}

		IEnumerator AnimateMedal()
		{
			// These are reset at the start of each enable, so re-enabling replays the effect from
			// hidden.
			mask.enabled = true;
			shine.enabled = true;
			canvasGroup.alpha = 0;
			yield return new WaitForSeconds(delay);
			// Starts the shine one shine-width to the left and keeps its vertical position.
			shine.rectTransform.anchoredPosition = new Vector2(-shine.rectTransform.rect.width, shine.rectTransform.anchoredPosition.y);
			shine.rectTransform.DOAnchorPos(new Vector2(medal.rectTransform.rect.width, shine.rectTransform.anchoredPosition.y), duration);
			canvasGroup.DOFade(1, duration);
			yield return new WaitForSeconds(duration);
			
			mask.enabled = false;
			shine.enabled = false;
			yield return null;
		}
	}

}
