/*
 * Fills a value-pack panel with a person, a hat and a tool. The person gets a pooled character
 * view, the skill list and a name line. The hat and the tool get name and description text passed
 * through ReplaceWithIcons. Any part whose data is missing is logged and its text is left as it
 * was. The view is spawned on first use, reused after that, and despawned on destroy.
 */
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ValuePackThreeContent : ValuePackContent<ValuePackThreeData> {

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
  [Header("Hat")]
  private TextMeshProUGUI hatNameText;

  [SerializeField]
  private TextMeshProUGUI hatDescriptionText;

  [SerializeField]
  [Header("Tool")]
  private TextMeshProUGUI toolNameText;

  [SerializeField]
  private TextMeshProUGUI toolDescriptionText;

  private DriftwoodIsland.CharacterView characterView;

  public override void UpdateContent(ValuePackData data) {
    base.UpdateContent(data);

    if (_data.person != null) {

      // Spawned once under characterContainer; later updates only set a new person.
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
    
    // Hat and tool both read title and description from ItemAmount.Item.
    if (_data.hatForage != null) {
      hatNameText.text = _data.hatForage.ItemAmount.Item.DescriptionInfo.Title.ReplaceWithIcons();
      hatDescriptionText.text = _data.hatForage.ItemAmount.Item.DescriptionInfo.Description.ReplaceWithIcons();
    } else {
      Debug.Log("Hat is null");
    }

    if (_data.toolForage != null) {
      toolNameText.text = _data.toolForage.ItemAmount.Item.DescriptionInfo.Title.ReplaceWithIcons();
      toolDescriptionText.text = _data.toolForage.ItemAmount.Item.DescriptionInfo.Description.ReplaceWithIcons();
    } else {
      Debug.Log("Tool is null");
    }
  }

  public override void OnDestroy() {

    // Despawns only when a pool table exists and a view was spawned, then clears the field so a
    // repeated call does nothing.
    if (PoolManager.Pools != null && characterView != null) {
      PoolManager.Pools["views"].Despawn(characterView.transform);
      characterView.Clear();
      characterView = null;
    }
    base.OnDestroy();
  }
}
