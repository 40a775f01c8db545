/*
 * Fills a value-pack panel with a person and two tools. The person gets a pooled character view,
 * the skill list and a name line; the weapon and the mech each get name and description text. Each
 * part is filled only when its data is present, and a missing part is logged with its text left as
 * it was. The pooled view is made on first use, reused after that, and returned to the pool on
 * destroy.
 */
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ValuePackFiveContent : ValuePackContent<ValuePackFiveData> {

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
  [Header("Tool One")]
  private TextMeshProUGUI toolOneNameText;

  [SerializeField]
  private TextMeshProUGUI toolOneDescriptionText;

  [SerializeField]
  [Header("Tool Two")]
  private TextMeshProUGUI toolTwoNameText;

  [SerializeField]
  private TextMeshProUGUI toolTwoDescriptionText;

  private DriftwoodIsland.CharacterView characterView;

  public override void UpdateContent(ValuePackData data) {
    base.UpdateContent(data);

    if (_data.person != null) {

      // Spawned once under characterContainer and reused on later updates.
      if (characterView == null) {
        characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<DriftwoodIsland.CharacterView>();
        characterView.Init();
      }
      characterView.Person = _data.person;
      skillListView.Person = _data.person;
      
      characterView.transform.localScale = Vector3.one;
      var inverseScale = 2f;
      // The container is drawn at twice size while the view stays at scale 1.
      characterContainer.localScale = new Vector2(inverseScale, inverseScale);


      personName.text = string.Format("{0}\\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", _data.person.DescriptionInfo.Title, _data.person.DescriptionInfo.Description);

    } else {
      Debug.Log("Person is null");
    }
    
    // Weapon text goes into the tool-two fields, passed through ReplaceWithIcons; the mech below
    // reads its DescriptionInfo directly rather than through ItemAmount.Item.
    if (_data.weapon != null) {
      toolTwoNameText.text = _data.weapon.ItemAmount.Item.DescriptionInfo.Title.ReplaceWithIcons();
      toolTwoDescriptionText.text = _data.weapon.ItemAmount.Item.DescriptionInfo.Description.ReplaceWithIcons();
    } else {
      Debug.Log("Hat is null");
    }

    if (_data.mech != null) {
      toolOneNameText.text = _data.mech.DescriptionInfo.Title.ReplaceWithIcons();
      toolOneDescriptionText.text = _data.mech.DescriptionInfo.Description.ReplaceWithIcons();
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
