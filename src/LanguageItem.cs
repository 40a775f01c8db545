/*
 * One row in the language list. Init stores the owning view and language code and shows the
 * localized name. A click passes the code back to the view, and Destroy drops both references
 * before the row is despawned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PathologicalGames;

public class LanguageItem : UIBehaviour {
  [SerializeField]
  private TextMeshProUGUI text;

  private LanguageView view;
  private string code;

  public void Init(LanguageView VIEW, string LANGUAGE_CODE, int LOCALIZATION_ID) {
    view = VIEW;
    code = LANGUAGE_CODE;
    text.text = Localization.Get(LOCALIZATION_ID);
  }

  public void OnClick() {
    AudioController.Play("button_click");
    view.SetLanguage(code);
  }
  
  public void Destroy() {
    view = null;
    code = null;
  }
}
