/*
 * One shop tab's page: it starts hidden and, when a tab is wired, follows that tab's toggle,
 * showing the tab styling and this page together when it turns on and hiding both when it turns
 * off.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using OblaVan;

namespace DriftwoodIsland
{
    public class ShopCategoryView : BasicView
    {
        [SerializeField]
        protected RectTransform content;
        public RectTransform Content { get { return content; } }

        [SerializeField]
        protected BasicTabView tab;
        public BasicTabView Tab { get { return tab; } }

        protected override void Awake()
		{
			gameObject.SetActive(false);

			if (tab)
				tab.Toggle.onValueChanged.AddListener(OnToggle);
        }

        public void OnToggle(bool isOn)
        {
            if (isOn)
            {
                tab.Show();
                gameObject.SetActive(true);
            }
            else
            {
                tab.Hide();
                gameObject.SetActive(false);
            }
        }
    }
}
