using System.Collections;

using PathologicalGames;


using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;


using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
  /// <summary>
  /// Project specific vertical dial view implementation.
  /// </summary>
  public class VerticalDialView<T, U> : BasicDialView<T, U> where T : Location where U : BasicLocationView<T>
  {
    #region Serialized Fields
    [SerializeField]
    protected Canvas canvas;
    [SerializeField]
    protected Canvas handleCanvas;
    #endregion

    #region Protected Methods
    /// <summary>
    /// Plays the vertical closing sound and starts closing the dial.
    /// </summary>
    protected override IEnumerator CloseDialStart()
    {
      // This method has no yield, so the sound plays as soon as it is called, before the returned
      // enumerator is stepped.
      AudioController.Play("dial_close_vertical");

      // The base enumerator is handed back unchanged, so the caller runs the usual closing
      // sequence right after the sound.
      return base.CloseDialStart();
    }

    /// <summary>
    /// Plays the vertical opening sound and starts opening the dial.
    /// </summary>
    protected override IEnumerator OpenDialStart()
    {
      // The opening sound also plays at call time, because the method only returns the base
      // coroutine.
      AudioController.Play("dial_open_vertical");

      return base.OpenDialStart();
    }

    /// <summary>
    /// Selects the specified model.
    /// </summary>
    /// <param name="model">Model.</param>
    public override void Select(T model)
    {
      base.Select(model);
    }
    #endregion
  }
}
