/*
 * Plays a sound on each click and spawns a pooled "Fish" at the click point, flipped horizontally
 * at random, then despawns it after one second.
 */
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;

public class FishTap : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler
{
	[SerializeField] private AudioSource audioSource;

	private RectTransform rectTransform;
	private int counter;

	private void Awake()
	{
		rectTransform = transform as RectTransform;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		audioSource.Play();
		counter++;
		if (counter >= 1)
		{
			Vector2 localPoint;
			// Converts the screen position into this rect's local space using the main camera, the
			// same space used for the fish's local position.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, Camera.main, out localPoint);
			StartCoroutine(SpawnFish(localPoint));
			counter = 0;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
	}

	public void OnPointerDown(PointerEventData eventData)
	{
	}

	public IEnumerator SpawnFish(Vector2 localPoint)
	{
		var fish = PoolManager.Pools["views"].Spawn("Fish", rectTransform).gameObject;
		fish.transform.localPosition = localPoint;
		(fish.transform as RectTransform).localScale = new Vector2(Random.value > 0.5f ? -1 : 1, 1);

		// Each fish is returned to the "views" pool after one second.
		yield return new WaitForSeconds(1f);
		PoolManager.Pools["views"].Despawn(fish.transform);
		yield return null;
	}
}
