/*
 * Pooled row showing a reward amount, and Remove hands it back to the "views" pool instead of
 * destroying it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PathologicalGames;

public class RewardItem : UIBehaviour {
    [SerializeField]
    private TextMeshProUGUI text;

    
    public void SetAmount (int AMOUNT) {
        text.text = AMOUNT.ToString();
    }

    public void Remove () {
        PoolManager.Pools["views"].Despawn(transform);
    }
}
