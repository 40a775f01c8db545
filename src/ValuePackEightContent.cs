/*
 * Fills one value-pack panel with the gem amount, the potion amount and the potion's energy gain.
 * When the pack holds a person, it also fills a pooled character view, the skill list and a name
 * line. The character view is spawned on first use, reused on later updates and returned to the
 * pool on destroy.
 */
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ValuePackEightContent : ValuePackContent<ValuePackEightData> {

  [SerializeField]
  [Header("Character")]
  private TextMeshProUGUI personName;

  [SerializeField]
  private RectTransform characterContainer;

  [SerializeField]
  private RectTransform sizeReference;

  [SerializeField]
  private DriftwoodIsland.SkillListView skillListView;

  [SerializeField]
  [Header("Gems")]
  private TextMeshProUGUI gemsAmountText;

  [SerializeField]
  [Header("Potion")]
  private TextMeshProUGUI potionAmountText;

  [SerializeField]
  private TextMeshProUGUI potionEnergyText;


  private DriftwoodIsland.CharacterView characterView;

  public override void UpdateContent(ValuePackData data) {
    base.UpdateContent(data);

    gemsAmountText.text = _data.getGemsAmount.ToString();
    potionAmountText.text = _data.getPotionAmount.ToString();
    // Shows a plus sign and the number, with the energy sprite on the next line; a value of 3
    // gives +3.
    potionEnergyText.text = string.Format("+{0}\n<i><b><sprite name=icons_energy_sys></b></i>", _data.getPotionValue);
    
    if (_data.person != null) {

      // Spawned once under characterContainer and kept for later updates.
      if (characterView == null) {
        characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<DriftwoodIsland.CharacterView>();
        characterView.Init();
      }
      characterView.Person = _data.person;
      skillListView.Person = _data.person;
      
      characterView.transform.localScale = Vector3.one;
      var inverseScale = 2f;
      // The view itself stays at scale 1 while its container is drawn at twice size.
      characterContainer.localScale = new Vector2(inverseScale, inverseScale);


      personName.text = string.Format("{0}\\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", _data.person.DescriptionInfo.Title, _data.person.DescriptionInfo.Description);

    }
  }

  public override void OnDestroy() {

    // Despawns only when a pool table exists and a view was spawned, then clears the field so a
    // second call does nothing.
    if (PoolManager.Pools != null && characterView != null) {
      PoolManager.Pools["views"].Despawn(characterView.transform);
      characterView.Clear();
      characterView = null;
    }
    base.OnDestroy();
  }
}
