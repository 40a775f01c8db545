/*
 * Spawns pooled cupid items that cross this rectangle on a repeating timer, and turns each item
 * passed to AddParticle into a gem reward with a flying particle. Start waits the configured
 * delay, and then a polling coroutine hands off to an endless spawn loop. Spawned items are kept
 * in a list, so items can report their removal through OnCupidRemove and the rest are destroyed
 * with the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using static DriftwoodIsland.Game;



public class CupidView : UIBehaviour
{
	RectTransform rectTransform;
	
	/// <summary>
	/// Items still alive. OnCupidRemove drops entries, and OnDestroy destroys whatever remains.
	/// </summary>
	List<CupidItem> items = new List<CupidItem>();

	private bool IsCupidActive()
	{
		return true;
	}
	
	private WaitForSeconds GetStartDelay()
	{
		return new WaitForSeconds((float)GlobalSettings.GetValue(GlobalSettings.Category.CUPID_DELAY));
	}
	
	private WaitForSeconds GetDelay()
	{
		return new WaitForSeconds((float)GlobalSettings.GetValue(GlobalSettings.Category.CUPID_DELAY));
	}
	
	private int GetRewardAmount()
	{
		return Random.Range(GlobalSettings.GetValue(GlobalSettings.Category.CUPID_REWARD_MIN), GlobalSettings.GetValue(GlobalSettings.Category.CUPID_REWARD_MAX));
	}
	
	protected override void Awake()
	{
		rectTransform = transform as RectTransform;

		base.Awake();
	}
	
	protected override void Start()
	{
		StartCoroutine(WaitForCampaign());
		
		base.Start();
	}

	public void AddParticle(CupidItem item)
	{
		Resource gem = Collection.GetObject<Resource>("resource_gem");
		ResourceView gemView = ResourcesView.GetView(gem);
		
		// The particle flies from the item toward the gem icon with a random sideways and upward
		// offset, and it gets the gem view's Refresh as its callback.
		PoolManager.Pools["views"].Spawn("CupidParticle", transform).GetComponent<CupidParticle>().Init(item.transform.position, gemView.icon.transform.position, new Vector2(Random.Range(-150f, 150f), Random.Range(250f, 450f)), 0f, gemView.Refresh);
		// Grants the random amount to the gem resource, tagged "cupid".
		gem.Change(new Change() { current = GetRewardAmount() }, ResourceChangeType.Gain, "cupid", "cupid");
	}

	private IEnumerator WaitForCampaign()
	{
		yield return GetStartDelay();
		
		// IsCupidActive returns true, so animation starts on the first pass after the start delay.
		while (true)
		{
			if (IsCupidActive())
			{
				StartCoroutine(DoAnimate());
				break;
			}
			
			yield return GetDelay();
		}
	}
	
	private IEnumerator DoAnimate()
	{
		while (true)
		{
			CupidItem item = PoolManager.Pools["views"].Spawn("CupidItem", rectTransform as Transform).GetComponent<CupidItem>();
			// Each item runs from 20 units left of the rectangle at 0.8 of yMin to 20 units past
			// its right edge at 0.8 of yMax.
			item.Init(this, new Vector3(rectTransform.rect.xMin - 20f, rectTransform.rect.yMin * 0.8f, 0f), new Vector3(rectTransform.rect.xMax + 20f, rectTransform.rect.yMax * 0.8f, 0f), 5f);
			
			items.Add(item);
			
			yield return GetDelay();

			if (!IsCupidActive())
			{
				gameObject.SetActive(false);
				break;
			}
		}
	}

	public void OnCupidRemove(CupidItem item)
	{
		items.Remove(item);
	}

	protected override void OnDestroy()
	{
		// Stopping the coroutines first keeps new items from being added while the list is torn
		// down.
		StopAllCoroutines();
		
		// Walking backward keeps the indices valid even if an item drops out of the list while it
		// is destroyed.
		for (int i = items.Count - 1; i >= 0; --i)
		{
			CupidItem item = items[i];
			item.Destroy();
		}
		
		items.Clear();
		
		base.OnDestroy();
	}
}
