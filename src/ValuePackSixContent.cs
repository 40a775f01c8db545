/*
 * Fills a value-pack panel with a worker and two items. The worker's person is looked up by the
 * labor id and shown in a pooled character view, with the skill list and a name line. The wig and
 * the weapon each get name and description text. Missing parts are logged and their text is left
 * unchanged. The pooled view is made once, reused, and returned to the pool on destroy.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ValuePackSixContent : ValuePackContent<ValuePackSixData> {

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
  [Header("Wig")]
  private TextMeshProUGUI toolOneNameText;

  [SerializeField]
  private TextMeshProUGUI toolOneDescriptionText;

  [SerializeField]
  [Header("Weapon")]
  private TextMeshProUGUI toolTwoNameText;

  [SerializeField]
  private TextMeshProUGUI toolTwoDescriptionText;

  private DriftwoodIsland.CharacterView characterView;

  public override void UpdateContent(ValuePackData data) {
    base.UpdateContent(data);

    if (_data.labor != null) {

      if (characterView == null) {
        characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<DriftwoodIsland.CharacterView>();
        characterView.Init();
      }
      // The person key is the labor id with every labor_ removed; an id of labor_fisher looks up
      // fisher.
      var worker = _data.labor.Id.Replace("labor_", string.Empty);
      var person = Collection.GetObject<Person>(worker);
      characterView.Person = person;
      skillListView.Person = person;

      
      characterView.transform.localScale = Vector3.one;
      // Here the container stays at normal size, with the view at scale 1 inside it.
      var inverseScale = 1f;
      characterContainer.localScale = new Vector2(inverseScale, inverseScale);

      personName.text = string.Format("{0}\\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", person.DescriptionInfo.Title, person.DescriptionInfo.Description);

    } else {
      Debug.Log("Person is null");
    }
    
    // The weapon fills the tool-two fields and the wig fills the tool-one fields, both passed
    // through ReplaceWithIcons.
    if (_data.weapon != null) {
      toolTwoNameText.text = _data.weapon.ItemAmount.Item.DescriptionInfo.Title.ReplaceWithIcons();
      toolTwoDescriptionText.text = _data.weapon.ItemAmount.Item.DescriptionInfo.Description.ReplaceWithIcons();
    } else {
      Debug.Log("Hat is null");
    }

    if (_data.wig != null) {
      toolOneNameText.text = _data.wig.ItemAmount.Item.DescriptionInfo.Title.ReplaceWithIcons();
      toolOneDescriptionText.text = _data.wig.ItemAmount.Item.DescriptionInfo.Description.ReplaceWithIcons();
    } else {
      Debug.Log("Tool is null");
    }
  }

  public override void OnDestroy() {

    // Despawns only when a pool table exists and a view was spawned; the field is then cleared so
    // a second call does nothing.
    if (PoolManager.Pools != null && characterView != null) {
      PoolManager.Pools["views"].Despawn(characterView.transform);
      characterView.Clear();
      characterView = null;
    }
    base.OnDestroy();
  }
}
