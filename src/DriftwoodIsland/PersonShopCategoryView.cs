/*
 * Holds the four containers that the person shop category fills with its sections.
 */
using UnityEngine;

namespace DriftwoodIsland
{
	public class PersonShopCategoryView : ShopCategoryView
	{
		public RectTransform valuePackContainer;

		public RectTransform rehabContainer;

		public RectTransform essenceContainer;

		public RectTransform peopleContainer;
	}
}
