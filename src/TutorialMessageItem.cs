/*
 * Pooled tutorial speech item: SetText replaces its label and Remove returns it to the "views"
 * pool.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class TutorialMessageItem : UIBehaviour {
    [SerializeField]
    private TextMeshProUGUI text;

    public void SetText(string TEXT) {
        text.text = TEXT;
    }

    public void Remove() {
        PathologicalGames.PoolManager.Pools["views"].Despawn(transform);
    }
}
