/*
 * A tutorial popup that refuses every Can* request and ends when the player closes it, either
 * through OnClick or a back navigation aimed at this popup. Begin registers the back and
 * localization listeners and sets up the optional Resources image and the text. Show then adds the
 * popup to navigation and scales it in after 2 seconds. Hide drops only the navigation hooks; End
 * also drops the localization listener and unloads the loaded sprite.
 */
using DG.Tweening;
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace DriftwoodIsland.Tutorial {
	public class TutorialPopup : TutorialPart {
		[SerializeField] private int textTranslationId = -1;
		[SerializeField] private TextMeshProUGUI text;
		[SerializeField] private Image image;
		[SerializeField] private GameObject imageHolder;
		[SerializeField] private string imagePath;

		private bool closeClick = false;

		public TutorialPopup() {

		}

		protected override bool CheckEndCondition() {
			return closeClick;
		}

		public override bool CanDeploy(Location location, Person person) {
			return false;
		}
		public override bool CanOpen(string ID) {
			return false;
		}
		public override bool CanUse(string ID) {
			return false;
		}

		public override bool CanSelect(string ID) {
			return false;
		}

		public override void Begin() {
			base.Begin();
			Game.Navigation.onBack.AddListener(OnNavigation);
			if(!string.IsNullOrEmpty(imagePath)) {
				imageHolder.SetActive(true);
				try {
					// Any exception from the load is swallowed, and the holder stays visible.
					image.sprite = Resources.Load<Sprite>(imagePath);
				} catch {

				}
			} else {
				imageHolder.SetActive(false);
			}
			Localization.OnUpdate.AddListener(OnLocalization);
			OnLocalization();
			transform.localScale = Vector3.zero;
			Show();
		}

		protected virtual void OnNavigation(GameObject view) {
			if(view == gameObject) {
				OnClick();
			}
		}

		private void OnLocalization() {
			// Unlike the base message id, 0 is a valid text id here; only negative ids leave the
			// text as it is.
			if(textTranslationId > -1) {
				text.text = Localization.Get(textTranslationId);
			}
		}

		public override void Show() {
			Game.Navigation.Add(gameObject);
			base.Show();
			transform
				.DOScale(Vector3.one, 0.3f)
				.SetDelay(2f)
				.SetEase(Ease.OutBack);
		}

		public void OnClick() {
			AudioController.Play("button_click");
			closeClick = true;
		}

		public override void Hide() {
			base.Hide();
			Game.Navigation.Remove(gameObject);
			Game.Navigation.onBack.RemoveListener(OnNavigation);
		}

		public override void End() {
			Game.Navigation.Remove(gameObject);
			Game.Navigation.onBack.RemoveListener(OnNavigation);
			Localization.OnUpdate.RemoveListener(OnLocalization);
			if(image.sprite != null) {
				Resources.UnloadAsset(image.sprite);
				image.sprite = null;
			}
			transform.DOKill();
			base.End();
		}
	}
}
