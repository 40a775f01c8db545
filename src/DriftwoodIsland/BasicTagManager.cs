/*
 * Hands out pooled Tag views that mark targets of type T, spawning the "TagHunt" prefab for hunt
 * tags and "TagNormal" for the rest from the "views" pool. A null target maps to one shared tag
 * kept in oneTag, and each non-null target gets its own tag, stored in a dictionary. Repeated
 * AddTag calls therefore return the existing tag rather than spawning another. RemoveTag clears
 * the tag, returns it to the pool and kills its transform tweens.
 */
using System.Collections.Generic;

using PathologicalGames;

using UnityEngine;
using UnityEngine.UI;

using TMPro;


using DG.Tweening;


using DriftwoodIsland.Logic;
using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland
{
  /// <summary>
  /// Contains all tag linked to a location or resource.
  /// </summary>
  public class BasicTagManager<T> where T : BasicView
  {
    /// <summary>
    /// One tag per non-null target, so a target is never tagged twice.
    /// </summary>
    private Dictionary<T, Tag> tagDictionary;
    /// <summary>
    /// The shared tag used whenever the target is null; it is null while no such tag is spawned.
    /// </summary>
    private Tag oneTag;

    /// <summary>
    /// Initializes a new instance of the <see cref="DriftwoodIsland.BasicTagManager`1"/> class.
    /// </summary>
    public BasicTagManager() {
      tagDictionary = new Dictionary<T, Tag>();
    }

    /// <summary>
    /// Add the specified tag to the target number type.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="target">Target.</param>
    /// <param name="parent">Parent.</param>
    public Tag AddTag(TagType type, T target, Transform parent) {
      Tag currentTag = null;
      
      // The first null-target call spawns the shared tag, labels it "NEW" and sizes it to the
      // parent.
      if (target == null && oneTag == null) {
        if (type == TagType.Hunt)
          oneTag = currentTag = PoolManager.Pools["views"].Spawn("TagHunt", parent).GetComponent<Tag>();
        else
          oneTag = currentTag = PoolManager.Pools["views"].Spawn("TagNormal", parent).GetComponent<Tag>();
        currentTag.transform.localScale = Vector2.one;
        currentTag.Init();
        currentTag.SetSize(parent as RectTransform);
        oneTag.Text = "NEW";
      } else if (target == null && oneTag != null) {
        currentTag = oneTag;
        currentTag.SetSize(parent as RectTransform);
      } else if (!tagDictionary.TryGetValue(target, out currentTag)) {
        if (type == TagType.Hunt)
          currentTag = PoolManager.Pools["views"].Spawn("TagHunt", parent).GetComponent<Tag>();
        else
          currentTag = PoolManager.Pools["views"].Spawn("TagNormal", parent).GetComponent<Tag>();
        currentTag.Init();
        currentTag.SetSize(parent as RectTransform);
        currentTag.Text = "NEW";
        tagDictionary.Add(target, currentTag);
      }

      return currentTag;
    }

    /// <summary>
    /// Removes the specified tag from the target number type.
    /// </summary>
    /// <param name="target">Target.</param>
    public Tag RemoveTag(T target) {
      Tag currentTag = null;
      
      // A null target removes the shared tag; a non-null target removes only its own entry, if it
      // has one.
      if (target == null && oneTag != null) {
        currentTag = oneTag;
      } else if (target != null && tagDictionary.TryGetValue(target, out currentTag)) {
        tagDictionary.Remove(target);
      }

      if (currentTag != null) {
        currentTag.Clear();
        currentTag.transform.localScale = Vector2.one;
        PoolManager.Pools["views"].Despawn(currentTag.transform);
        // Killing the transform's tweens stops any animation still running on the despawned
        // instance.
        currentTag.transform.DOKill();

        // currentTag is set to null here, so the method returns null in every case.
        currentTag = null;
        if (target == null)
          oneTag = null;
      }

      return currentTag;
    }
  }
}
