/*
 * Shows and enables the shop button only while the tutorial allows the shop, and opens the shop on
 * its gem tab.
 */
using DG.Tweening;
using DriftwoodIsland;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]
public class ShopButton : UIBehaviour {
    CanvasGroup canvasGroup;

    protected override void Start() {
        canvasGroup = GetComponent<CanvasGroup>();

        Game.Tutorial.OnTutorialUpdate.AddListener(OnTutorialUpdate);
        // Applies the current tutorial state once; the listener handles later changes.
        OnTutorialUpdate();
    }

    void OnTutorialUpdate() {
        canvasGroup.interactable = Game.Instance.TutorialCanOpen("shop");
        // Fully transparent when blocked, so the button is hidden rather than greyed out.
        canvasGroup.alpha = (canvasGroup.interactable) ? 1f : 0f;
    }

    public void OnClick() {
        Game.ShopView.Open(DriftwoodIsland.Data.ShopItemType.Gem);
    }
}
