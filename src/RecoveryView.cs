/*
 * Dialog describing a found saved game. Its text joins three localized strings chosen by the key
 * constants. The text is rebuilt on language change and at each show start, so setting
 * descriptionId before Show picks which found-game text appears.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class RecoveryView : DialogView {
    public static RecoveryView instance;

    public TextMeshProUGUI description;

    public const int FOUND_FB_GAME = 333;
    public const int FOUND_DEVICE_GAME = 334;
    public const int RECOVER_TEXT = 335;
    public const int WARNING_TEXT = 336;

    /// <summary>
    /// Localization key for the first sentence, defaulting to FOUND_DEVICE_GAME.
    /// </summary>
    public int descriptionId = FOUND_DEVICE_GAME;

    protected override void Awake() {
        // The instance is registered before base.Awake runs.
        instance = this;
        base.Awake();
    }

    protected override void Start() {
        base.Start();

        // Removing the handler first keeps a repeated Start from subscribing it twice.
        Localization.OnUpdate.RemoveListener(UpdateTexts);
        Localization.OnUpdate.AddListener(UpdateTexts);

        UpdateTexts();
    }

    protected override void OnDestroy() {
        Localization.OnUpdate.RemoveListener(UpdateTexts);
        base.OnDestroy();
    }

    private void UpdateTexts() {
        description.text = Localization.Get(descriptionId) + " " + Localization.Get(RECOVER_TEXT) + "\n\n" + Localization.Get(WARNING_TEXT);
    }

    public override void Show() {
        OnShowStart();

        RectTransform panel = transform as RectTransform;

        panel.DOKill();
        panel.sizeDelta = new Vector2(panel.sizeDelta.x, 62);
        // Grows from a height of 62 to 260 over half a second with an overshoot ease.
        panel.DOSizeDelta(new Vector2(panel.sizeDelta.x, 260), 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
    }

    protected override void OnShowStart() {
        UpdateTexts();
        base.OnShowStart();
    }

    protected override void OnShowEnd() {
        base.OnShowEnd();
    }

    protected override void OnHideStart() {
        base.OnHideStart();
    }

    protected override void OnHideEnd() {
        base.OnHideEnd();
    }
}
