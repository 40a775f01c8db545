/*
 * Keeps the sibling TextMeshPro label in sync with a localized string. It looks up the translation
 * by id on Start and whenever Localization raises its update event, and it can wrap the result in
 * a format string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class GardenLocalize : UIBehaviour {
    [SerializeField] private int translationId = 0;
    [SerializeField] private bool useFormat = false;
    [SerializeField] private string format;

    protected override void Start() {
        base.Start();
        // Removing before adding keeps a repeated Start from registering the handler twice.
        Localization.OnUpdate.RemoveListener(UpdateTexts);
        Localization.OnUpdate.AddListener(UpdateTexts);
        UpdateTexts();
    }

    protected override void OnDestroy() {
        Localization.OnUpdate.RemoveListener(UpdateTexts);
        base.OnDestroy();
    }

    void UpdateTexts() {
        // An id of zero or below leaves the label's existing text untouched.
        if (translationId > 0) {
            string txt = Localization.Get(translationId);
            GetComponent<TextMeshProUGUI>().text = useFormat ? string.Format(format, txt) : txt;
        }
    }
}
