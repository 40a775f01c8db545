/*
 * Shows one story choice as a logbook button. Assigning Data picks the button skin from the
 * choice's type flags and builds the label, adding price tags for costed choices. A click plays a
 * sound and raises OnClick with this button, so listeners know which choice was picked.
 */
namespace DriftwoodIsland {
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.EventSystems;
  using UnityEngine.Events;
  using TMPro;
  using Logic;
  using Data;

  /// <summary>
  /// Concrete event type that carries the clicked button.
  /// </summary>
  public class LogbookButtonEvent : UnityEvent<LogbookButton> {
  }

  public class LogbookButton : UIBehaviour {
    [Header("References"), SerializeField]
    private TextMeshProUGUI textField;
    [SerializeField]
    private Image buttonImage;

    [Header("Button skins"), SerializeField]
    private Sprite spriteDefault;
    [SerializeField]
    private Sprite spriteFight;
    [SerializeField]
    private Sprite spriteEscape;
    [SerializeField]
    private Sprite spriteClose;
    [SerializeField]
    private Sprite spriteDisabled;
    [SerializeField]
    private Sprite spriteCost;

    private StoryChoice data;
    public LogbookButtonEvent OnClick = new LogbookButtonEvent();

    public StoryChoice Data {
      get {
        return data;
      }
      set {
        data = value;
        string label = data.text;

        // Flags are checked in priority order (End, Fight, Escape, Cost), and the first match sets
        // the sprite. A cost choice gets the disabled skin only when the shop cannot pay it. An
        // affordable one gets the default skin.
        if ((data.type & ChoiceType.End) != ChoiceType.None) {
          buttonImage.overrideSprite = spriteClose;
          label = "<i><b><sprite name=icons_exit_log></b></i><space=5>" + label;
        } else if ((data.type & ChoiceType.Fight) != ChoiceType.None) {
          buttonImage.overrideSprite = spriteFight;
        } else if ((data.type & ChoiceType.Escape) != ChoiceType.None) {
          buttonImage.overrideSprite = spriteEscape;
        } else if ((data.type & ChoiceType.Cost) != ChoiceType.None && ShopManager.instance.CanPay(data.costGain) == false) {
          buttonImage.overrideSprite = spriteDisabled;
        } else {
          buttonImage.overrideSprite = spriteDefault;
        }

        // Checked apart from the skin choice, so an End or Fight choice that also has the Cost
        // flag still lists its prices.
        if ((data.type & ChoiceType.Cost) != 0) {
          foreach (ShopManager.PriceTag tag in ShopManager.instance.GetPriceTags(data.costGain)) {
            label += string.Format(" {0}", DisplayUtil.ToString(tag, true, true, false));
          }
        }

        textField.text = label;
        // Rebuilds layout at once so the button fits its new label in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
      }
    }

    public void OnButtonClick() {
      AudioController.Play("button_click");
      OnClick.Invoke(this);
    }
  }
}
