/*
 * Pooled speech bubble that follows a target RectTransform every frame. Open scales it up from
 * zero after a delay, holds it for two seconds, then calls Close. Close scales it back down and,
 * when that finishes, tells the manager and despawns the bubble. Remove kills all tweens, drops
 * the references and returns the object to the "views" pool; the manager also uses it to remove
 * bubbles directly.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OblaVan
{
    public class SpeechBubble : BasicView
    {
        [SerializeField]
        private TextMeshProUGUI contentText;

        [SerializeField]
        private Image arrow;

        private RectTransform thisRT;
        private RectTransform targetRT;

        public string Text { set { contentText.text = value; } }
        public RectTransform Target { set { targetRT = value; } }
        public BubbleManagerView manager;

        protected override void Start()
        {
            thisRT = transform as RectTransform;
        }

        Sequence seq;
        public void Open(float DELAY)
        {
            transform.localScale = Vector3.zero;

            seq = DOTween.Sequence();
            seq.AppendInterval(DELAY);
            seq.Append(transform.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutBack));
            seq.AppendInterval(2f);
            seq.OnComplete(Close);
        }

        public void Close()
        {
            if (seq != null)
            {
                // Killing the sequence stops its remaining steps, so the timed close cannot run
                // again after a manual one.
                seq.Kill();
                seq = null;
            }

            transform.DOKill();
            transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(OnClose);
        }

        private void OnClose()
        {
            if (manager != null) { manager.OnBubbleRemove(this); }
            Remove();
        }

        void Update()
        {
            // Places the bubble at the target's position; subtracting 0.95 of the rect's yMin
            // lifts it when yMin is negative, so a yMin of -50 moves it up by 47.5.
            thisRT.anchoredPosition = (Vector2)targetRT.position - new Vector2(0, targetRT.rect.yMin * 0.95f);
        }

        public void Remove()
        {
            if (seq != null)
            {
                seq.Kill();
                seq = null;
            }

            transform.DOKill();
            // Clearing the manager and target stops a reused bubble from reporting to or following
            // its old owner.
            manager = null;
            targetRT = null;
            PathologicalGames.PoolManager.Pools["views"].Despawn(transform);
        }
    }
}
