using System.Collections; 
using UnityEngine; 
using UnityEngine.UI; 
using DriftwoodIsland;

namespace OblaVan.Animation 
{ 
	public class Intro : MonoBehaviour 
	{ 
		[SerializeField]
		protected Animator animatorAnimation;

		private void Awake()
		{
			// Caps the frame rate at 30 for the whole application, not just the intro.
			Application.targetFrameRate = 30;
			animatorAnimation.SetTrigger("Play");
		}

		/// <summary>
		/// Loading continues on the coroutine started here, which is owned by the Loader so it outlives
		/// this object's Destroy call; Destroy takes effect at frame end.
		/// </summary>
		public void SkipAnimation()
        {
			animatorAnimation.Stop();
			Destroy(gameObject);
			Loader loader = FindObjectOfType<Loader>();
			loader.StartCoroutine(loader.ContinueLoading());
        }

		private IEnumerator DoSkip()
        {
			yield return StartCoroutine(FindObjectOfType<Loader>().ContinueLoading());
        }
	} 
} 
