/*
 * PopupManagerView is a dialog that spawns popups from the "views" pool into its container and
 * tracks them in a dictionary keyed by name. Asking again for the same bottle, steam engine or
 * part therefore returns the existing popup. Each popup registers itself with navigation in Init.
 * Going back on a popup calls Remove, which unregisters it and has the manager clear and despawn
 * it; the manager hides once no popups are left. OnClose only asks navigation to go back, so the
 * actual removal happens through the onBack event.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using OblaVan;

namespace DriftwoodIsland
{
	public class PopupManagerView : DialogView
	{
		[SerializeField] protected RectTransform container;

		private Dictionary<string, PopupView> dict = new Dictionary<string, PopupView>();

        protected override void Awake ()
        {
            base.Awake ();

            // The manager's object is made active in Awake whatever its scene state.
            gameObject.SetActive (true);
        }

        public override void Show ()
        {
            dialogCanvas.SetDialogCamera (useDialogCamera, disableUICamera);

            base.Show ();
        }

        public SteamEnginePopupView CreatePopupSteamEngine (TimeMashineView steamEngine)
        {
            PopupView result = null;
            SteamEnginePopupView steamEnginePopupView = null;

            // Reuses the popup already created under this engine's name.
            if (dict.TryGetValue (steamEngine.name, out result))
            {
                steamEnginePopupView = result as SteamEnginePopupView;
            }

            if (steamEnginePopupView == null)
            {
                steamEnginePopupView = PoolManager.Pools["views"].Spawn("SteamEnginePopupView", container).GetComponent<SteamEnginePopupView>();
				// The popup takes its source's name, so DestroyPopup removes the same dictionary
				// key.
				steamEnginePopupView.name = steamEngine.name;
                steamEnginePopupView.Init ();
                RectTransform rtf = steamEnginePopupView.transform as RectTransform;
                rtf.localPosition = Vector3.zero;
                steamEnginePopupView.SteamEngine = steamEngine;
                dict.Add (steamEnginePopupView.name, steamEnginePopupView);
            }

            Show ();

			return steamEnginePopupView;
        }

		public BottlePopupView CreatePopupBottle (RewardBottle rewardBottle)
		{
			PopupView result = null;
			BottlePopupView bottlePopupView = null;

			if (dict.TryGetValue (rewardBottle.name, out result))
			{
				bottlePopupView = result as BottlePopupView;
			}
			if (bottlePopupView == null)
			{
				bottlePopupView = PoolManager.Pools["views"].Spawn("BottlePopupView", container).GetComponent<BottlePopupView>();
				bottlePopupView.name = rewardBottle.name;
				bottlePopupView.Init ();
				RectTransform rtf = bottlePopupView.transform as RectTransform;
				rtf.localPosition = Vector3.zero;
				bottlePopupView.Bottle = rewardBottle;
				dict.Add (bottlePopupView.name, bottlePopupView);
			}
			Show ();

			return bottlePopupView;
		}

		public PartPopupView CreatePartPopup (Part part)
		{
			PopupView result = null;
			PartPopupView partPopupView = null;
			
			// Part popups are keyed by part Id rather than by object name.
			if (dict.TryGetValue (part.Id, out result))
			{
				partPopupView = result as PartPopupView;
			}
			if (partPopupView == null)
			{
				partPopupView = PoolManager.Pools["views"].Spawn("PartPopupView", container).GetComponent<PartPopupView>();
				partPopupView.name = part.Id;
				partPopupView.Init ();
				RectTransform rtf = partPopupView.transform as RectTransform;
				rtf.localPosition = Vector3.zero;
				// Makes the popup 100 units narrower relative to its anchors.
				rtf.sizeDelta = new Vector2(-100f, 0);
				// The Target setter refreshes the popup, so no separate Refresh call is needed.
				partPopupView.Target = part;
				
				dict.Add (partPopupView.name, partPopupView);
			}
			Show ();
			
			return partPopupView;
		}



		public void DestroyPopup(PopupView popupView)
		{
			dict.Remove(popupView.name);
			popupView.Clear();
			PoolManager.Pools["views"].Despawn(popupView.transform);

			// The dialog hides once the last popup is gone.
			if(dict.Count == 0)
			{
				Hide();
			}
		}
	}
	
    public class PopupView : BasicView
    {
        [SerializeField] protected Button closeButton;

        protected override void Awake ()
        {
            // All existing listeners are removed first, leaving OnClose as the button's only
            // handler.
            closeButton.onClick.RemoveAllListeners();
			closeButton.onClick.AddListener(OnClose);
			// Every popup hears all back events and reacts only to the one for its own object.
			Game.Navigation.onBack.AddListener(OnNavigation);
		}

		public override void Init ()
		{
			base.Init ();

			Game.Navigation.Add (this.gameObject);
		}
	

		protected void OnNavigation(GameObject view)
		{
			if(view == this.gameObject)
			{
				Remove ();
			}
		}

		public virtual void OnClose ()
        {
			Game.Navigation.Back (this.gameObject);
        }

		protected virtual void Remove()
		{
			Game.Navigation.Remove (this.gameObject);
			Game.PopupView.DestroyPopup (this);
		}

		public override void Refresh()
		{
			base.Refresh();
			
			// Clear runs after the base refresh; subclasses call base.Refresh before filling in
			// their own content.
			Clear ();
		}
    }
}
