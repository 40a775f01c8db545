/*
 * Drives a garden's grow animation through an Animator bool. Assigning Garden records whether the
 * garden should be grown, then shows or hides it to match. OnEnable replays that recorded state,
 * since coroutines cannot start while the object is inactive. Each show or hide coroutine waits
 * until the Animator is initialized before setting the "Grow" parameter.
 */
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DriftwoodIsland;

namespace OblaVan
{
	/// <summary>
	/// Garden grow animation.
	/// </summary>
	public class GardenAnimation : UIBehaviour
	{
		[SerializeField]
		private Image image;
		[SerializeField]
		private Animator animator;

		public Sprite sprite;

		/// <summary>
		/// The parameter hash is computed once per instance and used for both directions.
		/// </summary>
		private int hash = Animator.StringToHash("Grow");

		private Garden garden;
		public Garden Garden
        {
			set
            {
				garden = value;
				if (garden != null)
                {
					grow = true;
					Show();
                }
                else
                {
					grow = false;
					Hide();
                }
			}
        }

		private bool grow;
		protected override void OnEnable()
		{
			if (grow)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		private IEnumerator _animatingShow;
		/// <summary>
		/// Activation animation.
		/// </summary>
		private void Show()
		{
			// A coroutine cannot start on an inactive object, so the call is skipped here and
			// OnEnable applies the state later.
			if (gameObject.activeSelf && gameObject.activeInHierarchy)
			{
				// Restarting cancels a pending show, so only the latest request runs; show and
				// hide are tracked separately, so one of each can be waiting at once.
				if (_animatingShow != null) { StopCoroutine(_animatingShow); }
				StartCoroutine(_animatingShow = ShowCoroutine());
			}
		}

		IEnumerator ShowCoroutine()
		{
			WaitUntil animatorReady = new WaitUntil(() => animator.isInitialized);
			yield return animatorReady;
			animator.SetBool(hash, true);
		}

		private IEnumerator _animatingHide;
		/// <summary>
		/// Deactivation animation.
		/// </summary>
		private void Hide()
		{
			if (gameObject.activeSelf && gameObject.activeInHierarchy)
			{
				if (_animatingHide != null) { StopCoroutine(_animatingHide); }
				StartCoroutine(_animatingHide = HideCoroutine());
			}
		}

		IEnumerator HideCoroutine()
		{
			WaitUntil animatorReady = new WaitUntil(() => animator.isInitialized);
			yield return animatorReady;
			animator.SetBool(hash, false);
		}

		/// <summary>
		/// Destroys this object, then frees assets that are no longer referenced.
		/// </summary>
		private void OnGardenEnd()
        {
			Destroy(gameObject);
			Resources.UnloadUnusedAssets();
		}
    }
}
