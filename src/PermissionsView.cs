/*
 * Dialog asking the user for Android external storage access, shown at most twice in total by
 * counting attempts in PlayerPrefs. Show does nothing when a request is not possible or read
 * access is already granted. Otherwise it scales the panel in with a tween. The OK button sends
 * the write-permission request and closes the dialog.
 */
using DG.Tweening;
using UnityEngine;

public class PermissionsView : DialogView {
    public static PermissionsView instance;
    static System.Action currentAction;
    static System.Action currentFail;

    protected override void Awake() {
        instance = this;
        base.Awake();
    }

    /// <summary>
    /// Empty override, so tapping the shade does nothing here.
    /// </summary>
    protected override void OnShadeClick() {
    }

    public void OnOkClick() {
        AudioController.Play("button_click");
        Debug.Log("Permission request");
        UniAndroidPermission.RequestPremission(AndroidPermission.WRITE_EXTERNAL_STORAGE, () => {
        }, () => {
        });
        Hide();
    }

    public override void Show() {
        if (!UniAndroidPermission.CanRequestPermission()) {
            return;
        }
        if (UniAndroidPermission.IsPermitted(AndroidPermission.READ_EXTERNAL_STORAGE)) {
            return;
        }
        int timesAsked = PlayerPrefs.GetInt("write_external_storage_permission_asks", 0);
        // After two counted showings the dialog never appears again; the count is saved before the
        // panel opens.
        if (timesAsked >= 2) {
            return;
        }
        PlayerPrefs.SetInt("write_external_storage_permission_asks", timesAsked + 1);
        PlayerPrefs.Save();
        OnShowStart();
        RectTransform r = transform as RectTransform;
        // Kills any running tween on the panel so a pending hide cannot complete over the new
        // show.
        r.DOKill();
        r.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        r.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
    }
    
    public override void Hide() {
        OnHideStart();
        RectTransform r = transform as RectTransform;
        r.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.5f).SetDelay(0f).SetEase(Ease.InBack).OnComplete(OnHideEnd);
    }
}
