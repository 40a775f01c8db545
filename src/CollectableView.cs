/*
 * Shows one enemy entry in a collection list, using the same person icon for both images and a
 * label of the title plus the kill count.
 */
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectableView : MonoBehaviour
{
	[SerializeField] private Image shadowImage;
	[SerializeField] private Image mainImage;
	[SerializeField] private TextMeshProUGUI nameText;

	[SerializeField] private RectTransform flagContainer;
	
	public void SetContent(EnemySpawn enemy, int killCount)
	{
		Person person = Collection.GetObject<Person>(enemy.Id);
		Sprite image = Collection.GetIcon(person);
        
		mainImage.sprite = shadowImage.sprite = image;
		nameText.text = $"{person.DescriptionInfo.Title}: {killCount}";

		// With a kill count of 0 only the shadow image shows; any positive count shows the main
		// image and the flag instead.
		bool active = killCount > 0;

		if (shadowImage.gameObject.activeSelf == active)
		{
			shadowImage.gameObject.SetActive(!active);
		}

		if (mainImage.gameObject.activeSelf != active)
		{
			mainImage.gameObject.SetActive(active);
		}

		if (flagContainer.gameObject.activeSelf != active)
		{
			flagContainer.gameObject.SetActive(active);
		}
	}
}
