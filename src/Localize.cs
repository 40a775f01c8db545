/*
 * Sets the TextMeshProUGUI text from Localization.Get(translationId), optionally through
 * string.Format, on Start and on each Localization.OnUpdate.
 */
using ui = UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

#pragma warning disable 0649
[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
public class Localize : UIBehaviour {

	[SerializeField]
	private int translationId;

	[SerializeField]
    private bool useFormat;

    [SerializeField]
    private string format;

	protected override void Start() {
		base.Start();
        // Removing the listener first stops a repeated Start from registering it twice.
        Localization.OnUpdate.RemoveListener(UpdateTexts);
        Localization.OnUpdate.AddListener(UpdateTexts);
		UpdateTexts();
	}

	protected override void OnDestroy() {
		Localization.OnUpdate.RemoveListener(UpdateTexts);
		base.OnDestroy();
	}

    void UpdateTexts() {
        if (translationId > 0) {
            string t = Localization.Get(translationId);
            GetComponent<TMPro.TextMeshProUGUI>().text = (useFormat) ? string.Format(format, t) : t;
        }
    }
}
