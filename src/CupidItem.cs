/*
 * Drives one pooled, clickable cupid sprite that flies across the screen and can be popped. Init
 * resets state left over from earlier use and starts a randomized flight tween whose completion
 * calls Destroy. OnClick cancels that flight, notifies the view and plays the explosion, then
 * calls Destroy after 1.5 seconds. Destroy reports the removal to the view once and returns the
 * object to the "views" pool.
 */
using DG.Tweening;
using PathologicalGames;
using UnityEngine;

public class CupidItem : MonoBehaviour
{
    [SerializeField]
    private ImageAnimation icon;
    [SerializeField]
    private ParticleSystem trail;
    [SerializeField]
    private ParticleSystem explosion;
    [SerializeField]
    private AudioSource audioFlapping;
    [SerializeField]
    private AudioClip clipExplosion;
    [SerializeField]
    private CanvasGroup canvasGroup;

    private CupidView view;

    public void Init(CupidView view, Vector3 source, Vector3 target, float duration)
    {
        canvasGroup.interactable = true;
        if (trail != null)
        {
            trail.Play();
        }
        audioFlapping.Play();
        explosion.Clear();
        explosion.Stop();
        icon.image.enabled = true;
        this.view = view;
        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;
        // The start x sits at source.x, while y is taken at a random 0–30% of the way from
        // source.y to target.y.
        transform.localPosition = new Vector3(Mathf.Lerp(source.x, target.x, 0), Mathf.Lerp(source.y, target.y, Random.Range(0f, 0.3f)));
        // Waypoint x values are fixed fractions of the span, so with source.x 0 and target.x 100
        // they are 20, 40, 80, 100 and 150; each y is a random fraction in a rising band.
        Vector3[] path = new[] {
            new Vector3(Mathf.Lerp(source.x, target.x, 0.2f), Mathf.Lerp(source.y, target.y, Random.Range(0.2f, 0.3f))),
            new Vector3(Mathf.Lerp(source.x, target.x, 0.4f), Mathf.Lerp(source.y, target.y, Random.Range(0.3f, 0.6f))),
            new Vector3(Mathf.Lerp(source.x, target.x, 0.8f), Mathf.Lerp(source.y, target.y, Random.Range(0.6f, 0.9f))),
            new Vector3(Mathf.Lerp(source.x, target.x, 1f), Mathf.Lerp(source.y, target.y, Random.Range(0.8f, 1f))),
            new Vector3(target.x + 50, Mathf.Lerp(source.y, target.y, Random.Range(0.8f, 1f)))
        };
        // Linear easing keeps the flight speed even along the curve.
        transform.DOPath(path, duration, PathType.CatmullRom).SetEase(Ease.Linear).OnComplete(Destroy);
    }

    public void OnClick()
    {
        view.AddParticle(this);
        if (trail != null)
        {
            trail.Stop();
        }
        explosion.Play();
        icon.image.enabled = false;
        // Killing the flight tween stops its OnComplete from also calling Destroy.
        transform.DOKill();
        // Over 1.5 seconds the scale tweens toward 1; its completion is what calls Destroy after
        // the explosion plays.
        transform.DOScale(1, 1.5f).OnComplete(Destroy);
        audioFlapping.Stop();
        audioFlapping.PlayOneShot(clipExplosion);
        canvasGroup.interactable = false;
    }

    public void Destroy()
    {
        icon.image.enabled = true;
        explosion.Clear();
        transform.DOKill();
        // View is cleared below, so a second Destroy call does not notify the view again.
        if(view != null)
        {
            view.OnCupidRemove(this);
        }
        view = null;
        // Despawn only runs when the "views" pool exists.
        if (PoolManager.Pools != null && PoolManager.Pools.ContainsKey("views"))
        {
            PoolManager.Pools["views"].Despawn(transform);
        }
    }
}
