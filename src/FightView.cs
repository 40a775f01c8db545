/*
 * Runs a fight dialog. StartFight fills the arena, wires the hold buttons and slides the panel in.
 * Pressing attack starts the RepeatAttack coroutine, which keeps calling fight.Attack while the
 * button stays down and animates each roll with sound and damage. When either side wins, it
 * removes the listeners, reports the result, reads the matching story and leaves. The fight field
 * doubles as the in-progress flag: OnNavigation refuses to leave while it is set, and every ending
 * sets it to null. Heal can buy a potion on the spot, and Update keeps the heal button's
 * visibility and label current.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DriftwoodIsland;

public class FightView : DialogView
{
    /// <summary>
    /// Set in Awake, so it points at the most recently awakened instance.
    /// </summary>
    public static FightView instance;

	[SerializeField]
	[Header("References")]
	private FightArenaView arena;

	[SerializeField] private HoldButton attack;
	[SerializeField] private HoldButton escape;
	[SerializeField] private HoldButton heal;

	[SerializeField] private TextMeshProUGUI attackText;
	[SerializeField] private TextMeshProUGUI escapeText;
	[SerializeField] private TextMeshProUGUI healText;
	[SerializeField] private Image healIcon;
	[SerializeField] private Sprite noHeal;
	[SerializeField] private Sprite hasHeal;
	/// <summary>
	/// RepeatAttack waits for this flag before each round.
	/// </summary>
	private bool attackInteraction = true;
	private bool escapeInteraction = true;

	private Fight fight;
	private IEnumerator _coroutine;
	private bool buttonDown;
	/// <summary>
	/// Set when a new press cuts a running attack coroutine short, so the next round first replays
	/// the cut-off outcome quickly.
	/// </summary>
	private bool interupted;

	[Header("Fast Fight")] [SerializeField] 
	private float threshold = 200f;
	/// <summary>
	/// Updated on every release, and compared against threshold when each round starts.
	/// </summary>
	private System.DateTime pressDateTime = System.DateTime.UtcNow;
	protected override void Awake()
    {
        base.Awake();
        FightView.instance = this;
    }
    protected override void OnBackButtonClick()
    {
        base.OnBackButtonClick();
    }

    protected override void OnNavigation (GameObject view)
	{
		// Only reacts when this view is the target, and while a fight is set, leaving is refused
		// instead of handled.
		if (view == gameObject)
		{
			if (fight == null) base.OnNavigation (view);
			else DriftwoodIsland.Game.Navigation.Blocked();
		}
	}

	private FightState prevState;
	private FightState nextState;
	private Build potion;

	public void OnAttackDown()
	{
		// A press during a running round stops it mid-animation, stops the spin sound and marks
		// the next round as interrupted before a fresh coroutine starts.
		if(_coroutine != null) 
		{  
			StopCoroutine(_coroutine);
			_coroutine = null;
			interupted = true;
			if (AudioController.IsPlaying("fight_spin"))
			{
				AudioController.Stop("fight_spin");
			}
		}
		if(_coroutine == null)
		{
			buttonDown = true;
			StartCoroutine(_coroutine = RepeatAttack());
		}
	}
	
	public void OnAttackUp()
	{
		buttonDown = false;
		pressDateTime = System.DateTime.UtcNow;
	}

	private IEnumerator RepeatAttack()
	{
		// This first check finishes a fight whose deciding round was stopped by a new press before
		// its ending code ran, since nextState then already holds the win flag.
		prevState = nextState;
		if(nextState.fightEnemyWin)
		{
			// Listeners are removed first so that no further press can start another round while
			// the fight is being closed.
			RemoveListeners();
			fight.SendEvent(escape: false, win: false);
			fight.storyReader.Read(fight.lose);
			fight = null;
			OnNavigation(gameObject);
			DriftwoodIsland.Game.ExploreView.Refresh();
			if(DriftwoodIsland.Game.PeopleView != null)
			{
				DriftwoodIsland.Game.PeopleView.Refresh();
			}
			yield break;
		}
		else if(nextState.fightPeopleWin)
		{
			RemoveListeners();
			fight.SendEvent(escape: false, win: true);
			AchievementManager.TriggerEvent(EventTrigger.FIGHT_WIN, fight.enemy.person.Id, 1f);
			var winAudioObject = AudioController.Play("fight_win");
			// Waits for the win clip to finish before the story takes over; with no clip, the
			// story is read at once.
			if (winAudioObject != null) yield return new WaitForSeconds(winAudioObject.timeUntilEnd);
			fight.storyReader.Read(fight.win);
			fight = null;
			OnNavigation(gameObject);
			DriftwoodIsland.Game.ExploreView.Refresh();
			if(DriftwoodIsland.Game.PeopleView != null)
			{
				DriftwoodIsland.Game.PeopleView.Refresh();
			}
			yield break;
		}

		while(buttonDown)
		{	
			prevState = nextState;
			// Holds here until attack is allowed and a fight exists.
			yield return new WaitUntil(() => attackInteraction && fight != null);
			bool longAnimation = false;
			if (!prevState.fightEnemyWin || !prevState.fightPeopleWin)
			{
				nextState = fight.Attack();
				// A long spin needs more than threshold ms since the last release and no
				// interruption.
				longAnimation = (System.DateTime.UtcNow - pressDateTime).TotalMilliseconds > threshold && !interupted;
				Log.log(this, "{0}", longAnimation ? "long animation" : "short animation");
				if (interupted)
				{
					Log.log(this, "interupted!!!");
					interupted = false;
					// Replays the interrupted round in 0.1 s: reset, a quick spin to its roll, its
					// hit sound and damage, then a 0.1 s pause before the new round animates.
					arena.ResetRoll(prevState.roll);
					arena.AnimateRoll(prevState.roll, .1f);
					if (prevState.attackEnemyWin)
					{
						AudioController.Play("fight_hit_2");
					}
					else
					{
						AudioController.Play("fight_hit_1");
					}
					
					if(prevState.attackEnemyWin)	{arena.AnimatePeopleDamage(); }
					if(prevState.attackPeopleWin)	{arena.AnimateEnemyDamage(); }

					yield return new WaitForSeconds(.1f);
				}
				arena.UpdateStats(nextState.enemySkill, nextState.peopleSkill, fight.enemy.Roll);
				// A long spin lasts 0.8 s and a short one 0.2 s.
				arena.AnimateRoll(nextState.roll, longAnimation ? .8f : .2f);

				AudioObject spinAudioObject = null;
				if (longAnimation)
				{
					spinAudioObject = AudioController.Play("fight_spin");
				}

				if (longAnimation && spinAudioObject != null)
				{
					// A long spin waits until the spin clip has finished playing.
					yield return new WaitForSeconds(spinAudioObject.timeUntilEnd);
				}
				// "fight_hit_2" plays when the enemy won the exchange, and "fight_hit_1"
				// otherwise.
				var targetFightClip = nextState.attackEnemyWin ? AudioController.Play("fight_hit_2") : AudioController.Play("fight_hit_1");
				if(longAnimation && targetFightClip != null)
				{
					yield return new WaitForSeconds(longAnimation ? .2f : 0f);
				}
				
				if(nextState.attackEnemyWin)	{ arena.AnimatePeopleDamage(); }
				if(nextState.attackPeopleWin)	{ arena.AnimateEnemyDamage(); }
			}

			if(nextState.fightEnemyWin)
			{
				RemoveListeners();
				fight.SendEvent(escape: false, win: false);
				fight.storyReader.Read(fight.lose);
				fight = null;
				OnNavigation(gameObject);
				DriftwoodIsland.Game.ExploreView.Refresh();
				if(DriftwoodIsland.Game.PeopleView != null)
				{
					DriftwoodIsland.Game.PeopleView.Refresh();
				}
				yield break;
			}
			else if(nextState.fightPeopleWin)
			{
				RemoveListeners();
				fight.SendEvent(escape: false, win: true);
				AchievementManager.TriggerEvent(EventTrigger.FIGHT_WIN, fight.enemy.person.Id, 1f);
				var winAudioObject = AudioController.Play("fight_win");
				if (winAudioObject != null) yield return new WaitForSeconds(winAudioObject.timeUntilEnd);
				fight.storyReader.Read(fight.win);
				fight = null;
				OnNavigation(gameObject);
				DriftwoodIsland.Game.ExploreView.Refresh();
				if(DriftwoodIsland.Game.PeopleView != null)
				{
					DriftwoodIsland.Game.PeopleView.Refresh();
				}
				yield break;
			}
			else
			{
				// Short rounds yield a single frame, so holding the button keeps producing rounds
				// at frame pace; long rounds have already waited.
				if (!longAnimation)
				{
					yield return null;
				}
			}

			interupted = false;
		}
		// Reached only when the button is released; the ending branches leave through yield break.
		_coroutine = null;
	}

	public void StartFight(Fight fight)
	{
		// Clearing before assigning drops the views from any previous fight.
		arena.Clear();
		this.fight = fight;

		arena.AddEnemy(fight.enemy);
		arena.AddPeople(fight.people);

		// A fresh FightState has no win flags, so the first RepeatAttack passes its entry check.
		nextState = new FightState();

		// Removing first keeps listeners from stacking up across repeated StartFight calls.
		RemoveListeners();
		attack.onUp.AddListener(OnAttackUp);
		attack.onDown.AddListener(OnAttackDown);
		attackInteraction = true;
		attackText.text = fight.attack.text;

		// The escape button appears only when the escape choice carries the Escape flag.
		if((fight.escape.type & ChoiceType.Escape) != 0)
        {
			escape.gameObject.SetActive(true);
        	escape.onDown.AddListener(ChooseEscape);
			escapeInteraction = true;
			escapeText.text = fight.escape.text;
        }
		else
        {
			escape.gameObject.SetActive(false);
        }
		
		heal.onDown.AddListener(ChooseHeal);

		Show();

		// The stats shown on open come from the state returned by fight.Start, after Show has
		// begun the slide.
		FightState state = this.fight.Start();
		AudioController.Play("fight_start");
		arena.UpdateStats(state.enemySkill, state.peopleSkill, fight.enemy.Roll);
	}

	private void RemoveListeners()
	{
		if(attack != null)
		{
			attack.onDown.RemoveAllListeners();
			attack.onUp.RemoveAllListeners();
		}

		if(escape != null)
		{
			escape.onDown.RemoveAllListeners();
		}

		if(heal != null)
		{
			heal.onDown.RemoveAllListeners();
		}
	}

	private void ChooseEscape()
	{
		// Ignored when no fight is running. fight is cleared before navigating back, which also
		// lifts the block that OnNavigation applies.
		if(fight == null) return;
		if(escapeInteraction)
		{
			fight.SendEvent(escape: true, win: false);
			fight.storyReader.Read(fight.escape);
			fight = null;
			DriftwoodIsland.Game.Navigation.Back(gameObject);
			AudioController.Play("fight_escape");
		}
	}

	/// <summary>
	/// Predicate for FindAll: a person qualifies when present and their energy is not empty.
	/// </summary>
	bool CanHeal(Person person)
	{
		if(person == null)
		{
			return false;
		}
		return !person.Energy.IsEmpty();
	}

	private void ChooseHeal()
	{
		// Both views are refreshed first so that CanHeal and PotionCount reflect the current
		// stock.
		DriftwoodIsland.Game.BuildView.Refresh();
		DriftwoodIsland.Game.ForageView.Refresh();
		if(!DriftwoodIsland.Game.ForageView.CanHeal) return;
		List<Person> people = fight.people.FindAll(CanHeal);
		if(people == null || people.Count == 0) 
		{
			return;
		}
		if(DriftwoodIsland.Game.ForageView.PotionCount == 0)
		{
			// With no potion in stock, one is bought at the price of its first cost entry and used
			// at once. If it cannot be paid, the missing dialog opens with ChooseHeal as its
			// callback, so the attempt repeats afterwards.
			potion = DriftwoodIsland.Game.BuildView.OnePotion;
			if(potion == null) return;
			ItemModifier cost = potion.Cost[0].GetCostModifier();
			if(ShopManager.instance.CanPay(cost))
			{
				ShopManager.instance.TryToPay(cost, "buy heal during fight", "fight");
				ShopManager.instance.BuyInstantly(potion);

				DriftwoodIsland.Game.BuildView.Refresh();
				DriftwoodIsland.Game.ForageView.Refresh();
				HealSomeone();
			}
			else
			{
				MissingInfo info = MissingManager.instance.Buy(potion);
				info.callback = ChooseHeal;
				MissingView.instance.Show(info);
			}
		}
		else
		{
			HealSomeone();
		}
	}

	private void HealSomeone()
	{
		Log.log(this, DriftwoodIsland.Game.ForageView.CurrentPotion);
		if(DriftwoodIsland.Game.ForageView.CurrentPotion == null) return;
		List<Person> people = fight.people.FindAll(CanHeal);
		if(people != null && people.Count >= 1)
		{
			Person target = people[0];
			// Picks the person with the lowest energy progress; the strict comparison keeps the
			// first on ties, so progresses 0.4, 0.2, 0.2 select the second person.
			for(int i = 1; i < people.Count; i++)
			{
				if(target.Energy.Progress() > people[i].Energy.Progress())
				{
					target = people[i];
				}
			}
			Commands.WorkConsume(DriftwoodIsland.Game.ForageView.CurrentPotion, new List<Person>{target});
			arena.Refresh();
			DriftwoodIsland.Game.ForageView.Refresh();
			DriftwoodIsland.Game.PeopleView.Refresh();
			
			AudioController.Play("heal");
		}
	}

	/// <summary>
	/// Left empty, so clicking the shade never closes the fight.
	/// </summary>
	protected override void OnShadeClick()
	{
		
	}

	public override void Show()
	{
		if(state == DialogState.OPENED || state == DialogState.OPENING) return;
		
		// A fresh open waits 2.2 s for the shade, while reversing a close starts at once.
		float delayTime = state == DialogState.CLOSING ? 0f : 2.2f;
		
		gameObject.SetActive(true);
		// Only a closed dialog registers with navigation; one still closing just reruns
		// OnShowStart.
		if(state == DialogState.CLOSED)
		{
			DriftwoodIsland.Game.Navigation.Add(gameObject);
		}
		else
		{
			OnShowStart();
		}
		state = DialogState.OPENING;
		dialogCanvas.UpdateVisibility();
		
		dialogCanvas.ShadeShow(delayTime);
		
		float duration = .5f;

		rectTransform.DOKill(false);
		// The anchors start one panel width to the right (x 1..2) and slide to 0..1 in 0.5 s;
		// OnShowEnd then refreshes the arena.
		rectTransform.anchorMax = new Vector2(x: 2f, y: 1f);
		rectTransform.anchorMin = new Vector2(x: 1f, y: 0f);
		rectTransform.DOAnchorMax(Vector2.one, duration);
		rectTransform.DOAnchorMin(Vector2.zero, duration).OnComplete(OnShowEnd);
	}

	protected override void OnShowStart()
	{
	}

	protected override void OnShowEnd()
	{
		base.OnShowEnd();
		arena.Refresh();
	}

	public void Interupt()
	{
		// Clears the fight without sending a result or reading a story, then hides.
		fight = null;
		Hide();
	}

	public override void Hide()
	{
		if(state == DialogState.CLOSED || state == DialogState.CLOSING) return;
		// Stops any attack coroutine so that no round runs against a hidden view.
		if(_coroutine != null)
		{
			StopCoroutine(_coroutine);
			_coroutine = null;
		}

		// Cutting an opening short slides back immediately; otherwise the slide starts after 0.5
		// s.
		float delayTime = state == DialogState.OPENING ? 0f : .5f;
		OnHideStart();
		
		float duration = .5f;

		rectTransform.DOKill(false);
		rectTransform.DOAnchorMax(new Vector2(x: 2f, y: 1f), duration).SetDelay(delayTime);
		rectTransform.DOAnchorMin(new Vector2(x: 1f, y: 0f), duration).SetDelay(delayTime).OnComplete(OnHideEnd);
		
		DriftwoodIsland.Game.ExploreView.Refresh();
		DriftwoodIsland.Game.PeopleView.Refresh();
	}
	
	protected override void OnHideStart()
	{
		base.OnHideStart();
	}
	
	protected override void OnHideEnd()
	{
		// Pooled views are despawned only after the slide-out has finished.
		arena.Clear();
		base.OnHideEnd();
		LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
	}

	private int numOfPotions = -1;
	private void Update()
	{
		// Changes the heal button's active state only when it differs from what ForageView allows.
		if(heal.gameObject.activeSelf != DriftwoodIsland.Game.ForageView.CanHeal)
		{
			heal.gameObject.SetActive(DriftwoodIsland.Game.ForageView.CanHeal);
		}

		if(DriftwoodIsland.Game.ForageView.CanHeal) 
		{
			numOfPotions = DriftwoodIsland.Game.ForageView.PotionCount; 
			// With potions in stock, the label shows the count; otherwise it shows the price of
			// buying one, taken from the first price tag.
			if(numOfPotions > 0) 
			{
				healText.text = string.Format(Localization.Get(653), numOfPotions);
				healIcon.overrideSprite = hasHeal;
			}
			else 
			{
				potion = DriftwoodIsland.Game.BuildView.OnePotion;
				if(potion == null) 
				{
					return;
				}
				System.Collections.Generic.List<ShopManager.PriceTag> prices = ShopManager.instance.GetPriceTags(potion.Cost.ConvertAll<Modifier>(input => input.GetCostModifier()));
				healText.text = string.Format(Localization.Get(654), DisplayUtil.ToString(prices[0], true, true, false));
				healIcon.overrideSprite = noHeal;
			}
		}
	}
}
