/*
 * Shows one logbook entry that offers story choices as pooled buttons, with an optional part-shop
 * addon above them. SetData adds the addon when the type carries the PartShop flag. It then either
 * spawns a button for each choice or shows plain text. A click goes through OnChoice, which checks
 * the cost and, if it cannot be paid, opens MissingView with a retry callback. Otherwise it pays,
 * replaces the buttons with the chosen text, hands the choice to its story reader, and hides the
 * view for ending choices. RemoveChoices despawns the buttons and eases the bubble's height down
 * to what remains.
 */
namespace DriftwoodIsland
{
  using System.Collections.Generic;

  using DG.Tweening;

  using DriftwoodIsland.Data;
  using DriftwoodIsland.Logic;

  using PathologicalGames;

  using TMPro;

  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;

  using LayoutElement = UnityEngine.UI.LayoutElement;

  public class LogbookViewItemChoice : LogbookViewItem
  {
    public override bool HasChoices
    {
      // True while at least one choice button is spawned.
      get { return this.buttons.Count > 0; }
    }

    public override void SetData(LogbookView VIEW, LogbookData DATA)
    {
      base.SetData(VIEW, DATA);

      this.text.fontSize = 8f * Game.viewScaleCorrection;

      // Bit-flag test, so PartShop can be combined with other interaction types.
      if ((this.data.type & StoryInteractionType.PartShop) == StoryInteractionType.PartShop) {
        this.AddAddon<LogbookPartShopAddon, Explore>(this.data.owner as Explore);
      }

      if (this.data.choices != null) {
        this.UpdateChoices();
        this.text.gameObject.SetActive(false);
      } else if (this.data.text != null) {
        this.text.gameObject.SetActive(true);
        this.text.text = this.data.text;
      }

      // A preferred height of -1 tells the LayoutElement to ignore it, so the bubble sizes to its
      // content.
      this.bubbleLayout.preferredHeight = -1;
    }

    public void UpdateChoices()
    {
      if (this.data.choices == null) {
        return;
      }
			
      // Starts at the current button count, so only new choices are added. With 2 buttons and 4
      // choices, indices 2 and 3 are spawned.
      for (int i = this.buttons.Count; i < this.data.choices.Count; i++) {
        this.AddChoice(this.data.choices[i]);
      }
    }

    public void AddAddon<T, U>(U data) where T : LogbookAddon<U>
    {
      // Only one addon is held at a time; a second call is ignored, whatever its type.
      if (this.addonObject != null) {
        return;
      }

      // The pool entry is named after the addon type's full, namespace-qualified name.
      var fab = PoolManager.Pools["views"].Spawn(typeof(T).ToString(), this.addonHolder).GetComponent<T>();
      this.addonObject = fab.gameObject;
			fab.Data = data;
      this.addonHolder.gameObject.SetActive(true);
    }

    public void RemoveAddon()
    {
      if (this.addonObject == null) {
        return;
      }

      SpawnPool pool = null;
      // If the "views" pool no longer exists, the despawn is skipped but the reference is still
      // cleared.
      PoolManager.Pools.TryGetValue("views", out pool);
      if (pool) {
        pool.Despawn(this.addonObject.transform);
      }

      this.addonObject = null;
      this.addonHolder.gameObject.SetActive(false);
    }

    public void AddChoice(StoryChoice DATA)
    {
      var choiceButtonGo = PoolManager.Pools["views"].Spawn("LogbookChoiceButton", this.buttonHolder).GetComponent<LogbookButton>();
      choiceButtonGo.Data = DATA;
      // Each button reports back through OnChoice with itself as the argument.
      choiceButtonGo.OnClick.AddListener(this.OnChoice);

      // Affordability is checked once at spawn; this method does not refresh the button later.
      choiceButtonGo.enabled = ShopManager.instance.CanPay(DATA.costGain);
      this.buttons.Add(choiceButtonGo);
    }

    public void RemoveChoices()
    {
      this.RemoveAddon();

      SpawnPool pool = null;
      PoolManager.Pools.TryGetValue("views", out pool);
      // The old holder height is captured first and pinned on the bubble, so it shrinks over 0.5 s
      // instead of jumping. It is released to -1 when the tween finishes.
      float init = this.buttonHolder.rect.height;
      foreach (var button in this.buttons) {
        button.OnClick.RemoveAllListeners();
        if (pool != null) {
          // Despawns through the indexer, which requires the pool to exist, as the check above
          // ensures.
          PoolManager.Pools["views"].Despawn(button.transform);
        } else {
          Destroy(button.gameObject);
        }
      }
      this.buttons.Clear();

      LayoutRebuilder.ForceRebuildLayoutImmediate(this.layout.transform as RectTransform);
      this.bubbleLayout.preferredHeight = init;
      this.bubbleLayout.DOPreferredSize(new Vector2(this.bubbleLayout.preferredWidth, this.buttonHolder.rect.height), 0.5f).OnComplete(() => {
        this.bubbleLayout.preferredHeight = -1;
      });
    }

    #region viewItem
    protected override void ShowAnimate(float DELAY)
    {
      float duration = 0.4f;
      float delay    = DELAY;

      // This is a mirror of the location entries: the icon enters from the right (+50).
      this.icon.anchoredPosition = new Vector2(50, this.icon.anchoredPosition.y);
      this.icon.DOAnchorPos(
        new Vector2(0f, this.icon.anchoredPosition.y), 
        duration * 0.6f
        )
        .SetDelay(delay)
        .SetEase(Ease.OutBack);

      int progressBarWidth = Mathf.CeilToInt((this.view.transform as RectTransform).rect.width) + 1;
      // The padding starts as (-width+38, width) and eases to (0, 38), so the row slides in from
      // the left.
      this.layout.padding = new RectOffset(-progressBarWidth + 38, progressBarWidth, 0, 0);
      this.showTween = DOTween.To(() => this.layout.padding, (RectOffset R) => this.layout.padding = R, new RectOffset(0, 38, 0, 0), duration).
      SetDelay(delay).
      SetEase(Ease.OutBack).OnStart(this.view.OnShowAnimationStart).OnComplete(this.OnShow);
    }
    #endregion

    #region callback
    public void OnChoice(LogbookButton BUTTON)
    {
      StoryChoice choice = BUTTON.Data;
      // When the cost cannot be paid, MissingView is opened with a callback that re-runs this
      // method for the same button. The choice is left untouched until that happens.
      if ((choice.type & ChoiceType.Cost) != 0) {
        if (!ShopManager.instance.CanPay(choice.costGain)) {
          MissingInfo info = MissingManager.instance.Buy(choice.costGain);
          info.callback = () => {
            OnChoice(BUTTON);
          };

          MissingView.instance.Show(info);
          return;
        }
      }

			ShopManager.instance.TryToPay(choice.costGain);
        this.text.gameObject.SetActive(true);
        // The chosen text is also written into the data, so the entry shows it if SetData runs
        // again.
        this.text.text = this.data.text = choice.text;
			this.view.RemoveChoice();

      choice.storyReader.Read(choice);

			// Either an End or an Escape flag closes the logbook view after the story reader has
			// run.
			if (((choice.type & ChoiceType.End) != 0) || ((choice.type & ChoiceType.Escape) != 0)) {
        this.view.Hide();
      }
      // The cost is cleared only after paying and reading, so the choice cannot charge again.
      choice.costGain.Clear();
    }
    #endregion

    #region LogbookViewItem
    public override void Destroy()
    {
      if (this.icon != null) {
        this.icon.DOKill(false);
      }

      // Also removes the addon, since RemoveChoices calls RemoveAddon.
      this.RemoveChoices();
      base.Destroy();
    }
    #endregion

    #region serialized
    [SerializeField]
    private LayoutGroup layout = null;
    [SerializeField]
    private LayoutElement bubbleLayout = null;
    [SerializeField]
    private RectTransform addonHolder  = null;
    [SerializeField]
    private RectTransform buttonHolder = null;
    [SerializeField]
    private RectTransform icon      = null;
    [SerializeField]
    private TextMeshProUGUI text    = null;
    #endregion

    private GameObject addonObject;
    /// <summary>
    /// The order matches data.choices, which UpdateChoices relies on to resume from buttons.Count.
    /// </summary>
    private List<LogbookButton> buttons = new List<LogbookButton>();
  }
}
