using System.Collections.Generic;

using UnityEngine;
using TMPro;
using OblaVan;



namespace DriftwoodIsland
{
  /// <summary>
  /// Displays a counter for limits and accurate notification counter.
  /// </summary>
  public class CounterView : BasicView
  {
    [SerializeField]
    protected TextMeshProUGUI countText;
    [SerializeField]
    protected int count;

    /// <summary>
    /// The counts.
    /// </summary>
    private Dictionary<GameObject,int> counts = new Dictionary<GameObject, int>();
    #region Methods
    /// <summary>
    /// Updates the count.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="value">Value.</param>
    public void UpdateCount(GameObject target, int value) {
      // Repeated calls for the same target replace its value; they do not add to it.
      if (!counts.ContainsKey(target)) {
        counts.Add(target, 0);
      }

      counts [target] = value;

      Refresh();
    }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <returns>The count.</returns>
    /// <param name="target">Target.</param>
    public int GetCount(GameObject target) {
      if (!counts.ContainsKey(target)) {
        return 0;
      }

      return counts [target];
    }

    /// <summary>
    /// Refresh this instance.
    /// </summary>
    public override void Refresh() {
      base.Refresh();

      count = 0;

      foreach (KeyValuePair<GameObject, int> c in counts) {
        count += c.Value;
      }

      // A zero total hides the counter and leaves the old text in place. Example: sources at 2 and
      // 3 show "5", and setting both to 0 hides it.
      if (count == 0 && gameObject.activeSelf) {
        gameObject.SetActive(false);
        return;
      } else if (count > 0 && !gameObject.activeSelf) {
        gameObject.SetActive(true);
      }

      countText.text = count.ToString();
    }
    #endregion
  }
}
