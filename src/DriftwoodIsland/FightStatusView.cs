/*
 * Draws a ring of segment images whose split between enemy and friendly sprites follows roll,
 * highlights the segment under targetPosition, and spins a sword pointer onto a result.
 * AnimateRoll tweens targetPosition and the sword rotation together in one DOTween sequence. The
 * sequence's OnUpdate calls Refresh, so the highlight follows the tween on every step. The skill
 * setters only write floored numbers to text, while the Roll setter redraws at once. The sequence
 * field lets a new spin cancel one still running, and ResetRoll and OnComplete set the sword
 * material's float back to 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using OblaVan;

namespace DriftwoodIsland
{
    /// <summary>
    /// Makes Unity call Awake in edit mode as well, so the material float is also reset in the
    /// editor.
    /// </summary>
    [ExecuteInEditMode]
    public class FightStatusView : BasicView
    {
        [Header("Circle Settings")]
        [SerializeField] private Image template;
        [SerializeField] private RectTransform container;
        [SerializeField] private int numStatuses;
        public List<Image> statuses;
        [SerializeField] private float radius = 15f;
        [SerializeField] private bool flip;
        
        [Header("Image Color Settings")]
        [SerializeField] private Sprite friendlyActiveSprite;
        [SerializeField] private Sprite friendlyInactiveSprite;
        [SerializeField] private Sprite enemyActiveSprite;
        [SerializeField] private Sprite enemyInactiveSprite;

        [Header("Chance Ratio Settings")]
        [SerializeField, Range(0, 1)] private float roll = .27f;
        
        [Header("Positions")]
        [SerializeField] private float targetPosition;
        [SerializeField] private int currentPosition;
        
        [Header("Normalized Positions")]
        [SerializeField] private int normalizedPosition;
        [SerializeField] private int normalizedBorder;

        [Header("Text")]
        [SerializeField] private TextMeshProUGUI peopleStatsText;
        [SerializeField] private TextMeshProUGUI enemyStatsText;

        [Header("Images")]
        [SerializeField] private Image sword;
        [SerializeField] private Image shine;

        private float enemySkill;
        private float peopleSkill;

        /// <summary>
        /// Landing point of the latest AnimateRoll, used to snap targetPosition when that spin is
        /// cut short.
        /// </summary>
        private float currentRoll;
        private Sequence sequence;

        public float Roll
        {
            set
            {
                roll = value;
                Refresh();
            }
        }

        public float EnemySkill
        {
            set
            {
                enemySkill = value;
                enemyStatsText.text = Mathf.Floor(enemySkill).ToString();
            }
        }

        public float PeopleSkill
        {
            set
            {
                peopleSkill = value;
                peopleStatsText.text = Mathf.Floor(peopleSkill).ToString();
            }
        }

        /// <summary>
        /// Kills the sequence without clearing the field, so the next AnimateRoll still snaps
        /// targetPosition to the last landing point before it starts.
        /// </summary>
        public void ResetRoll(float targetRoll)
        {
            if (sequence != null)
            {
                sequence.Kill();
            }
            sword.material.SetFloat("_MultiplyStrenght", 0f);
        }

        public void AnimateRoll(float targetRoll, int numOfRotations, float duration)
        {
            sword.material.SetFloat("_MultiplyStrenght", 0f);

            bool targetIsHigher = targetRoll > roll;
            float delta = Mathf.Abs(roll - targetRoll);
            // Keeps the landing point at least 0.1 away from roll, on the side where it already
            // lies, clamped to 0..1. For example, roll 0.27 and target 0.3 becomes 0.4. An exact
            // match counts as lower and moves down.
            if (delta < 0.1f)
            {
                targetRoll += targetIsHigher ? 0.1f : -0.1f;
                targetRoll = Mathf.Clamp(targetRoll, 0f, 1f);
            }

            // A running spin is cut here: targetPosition jumps to that spin's landing point and
            // the ring is redrawn, so the new spin starts where the old one would have ended.
            if (sequence != null)
            {
                sequence.Kill();
                sequence = null;

                targetPosition = currentRoll;
                Refresh();
            }
            currentRoll = targetRoll;
            // Drops the whole turns left over from the previous spin, whose tween ended at target
            // plus rotations.
            targetPosition = targetPosition % 1f;
            
            //calculate the chance modified roll
            float calculatedRoll = (targetRoll + numOfRotations);

            // calculate the actual position in Status from, where rotation will end
            float statusIndex = Mathf.FloorToInt((calculatedRoll * numStatuses) % numStatuses);

            // Mirrors the index when the ring is flipped. Adding numStatuses twice keeps the
            // operand non-negative, and index 0 stays 0.
            statusIndex = flip ? ((-statusIndex + numStatuses + numStatuses) % numStatuses) : statusIndex;
            
            // calculate the rotation of sword, needs to be negative, since it's clear, rotation direction
            float initialPosition = Mathf.Min(statusIndex, Mathf.Max(0, statusIndex));
            float posDiff = Mathf.PI / statuses.Count * 2;
            // Example with 10 segments, target 0.35 and one rotation: calculatedRoll is 1.35,
            // index 3 and step 36 degrees, so endZRotation is -108 - 360 = -468. FastBeyond360
            // lets the sword turn past a full circle instead of taking the short way.
            float endZRotation = -(posDiff) * initialPosition * Mathf.Rad2Deg - 360 * numOfRotations;
            
            float pushDelay = 0.1f;
            float shineDuration = Mathf.Max(duration - pushDelay, 0f);
            sequence = DOTween.Sequence();
            sequence.Insert(0, DOTween.To(() => targetPosition, x => targetPosition = x, calculatedRoll, duration)
                .SetEase(Ease.OutBack));
            sequence.Insert(0, sword.rectTransform 
                .DORotate(new Vector3(0, 0, endZRotation), duration, RotateMode.FastBeyond360)
                .SetEase(Ease.OutBack));
            // The material float ramps from 0 to 1 over the final pushDelay (0.1 s) of the spin,
            // starting at duration minus 0.1, or at 0 when duration is shorter.
            sequence.Insert(shineDuration, sword.material 
                .DOFloat(1f, "_MultiplyStrenght", pushDelay)
                .SetEase(Ease.OutQuad));
            sequence.OnUpdate(Refresh);
            sequence.OnComplete(OnComplete);
           
            
        }

        private void OnComplete()
        {
            sequence = null;
            sword.material.SetFloat("_MultiplyStrenght", 0f);
        }

        private void Create()
        {
            while (statuses.Count != numStatuses)
            {
                // Create missing statuses
                if (statuses.Count < numStatuses)
                {
                    GameObject go = Object.Instantiate(template.gameObject);
                    go.name = "status" + statuses.Count;
                    go.SetActive(true);
                    go.transform.SetParent(container, false);
                    Image status = go.GetComponent<Image>();
                    statuses.Add(status);
                }
                // Remove extra statuses
                else if (statuses.Count > numStatuses)
                {
                    DestroyImmediate(statuses[statuses.Count - 1].gameObject);
                    statuses.RemoveAt(statuses.Count - 1);
                }
            }
        }

        public override void Refresh()
        {
            // Gives the number of enemy segments at the start of the ring, kept between 1 and
            // numStatuses - 1. With 10 segments, roll 0.27 gives floor(2.699)+1 = 3. Roll 0.3
            // gives floor(2.999)+1 = 3, because the 0.0001 stops an exact multiple from adding a
            // segment. Roll 0 gives 1 and roll 1 gives 9.
            normalizedBorder = Mathf.Clamp(Mathf.FloorToInt((roll - 0.0001f) * numStatuses) + 1, 1, numStatuses - 1);

            // targetPosition can exceed 1 while spinning, so the modulo wraps it: 1.35 with 10
            // segments gives 13.5 % 10 = 3.5, floored to 3.
            currentPosition = Mathf.FloorToInt((targetPosition * numStatuses) % numStatuses);
            currentPosition = flip ? ((-currentPosition + numStatuses + numStatuses) % numStatuses) : currentPosition;
            normalizedPosition = Mathf.Min(currentPosition, Mathf.Max(0, currentPosition));
            // The angle step uses statuses.Count while the index math uses numStatuses, so the two
            // are expected to match.
            float posDiff = Mathf.PI / statuses.Count * 2;
            
            for (int i = 0; i < statuses.Count; i++)
            {
                // status = "part of the circle"
                bool isTargeted = normalizedPosition == i;
                bool isFriendly = false;

                // Segments at or past normalizedBorder are friendly; those before it are enemy.
                isFriendly = normalizedBorder - i <= 0;

                statuses[i].overrideSprite = isFriendly ? (isTargeted ? friendlyActiveSprite : friendlyInactiveSprite) : 
                    (isTargeted ? enemyActiveSprite : enemyInactiveSprite);

                DisplayUtil.SetNativeSizeFromSprite(statuses[i], statuses[i].overrideSprite);

                float posNow = posDiff * i;
                // Segment 0 sits at the top and later indices go clockwise around the ring, or
                // counter-clockwise when flipped, with positions rounded to whole units.
                statuses[i].rectTransform.anchoredPosition = new Vector2(x: Mathf.Round(flip ? -Mathf.Sin(posNow) * radius : Mathf.Sin(posNow) * radius), y: Mathf.Round(Mathf.Cos(posNow) * radius));
            }
            
        }

        protected override void Awake()
        {
            base.Awake();
            // The sword starts without the material effect.
            sword.material.SetFloat("_MultiplyStrenght", 0f);
        }
    }
}
