using DG.Tweening;
using UnityEngine;

/// <summary>
/// A popup of the scene, inactive until shown. Show scales it in and then calls OnShowComplete;
/// Hide closes it and lets the map release the rewards and lives that it held back.
/// </summary>
public class Popup : MonoBehaviour
{
    public float showTime = 0.3f;

    protected PopupManager Manager
    {
        get { return FindObjectOfType<PopupManager>(); }
    }

    public virtual void Show(bool showBlackout)
    {
        PopupManager manager = Manager;
        if (manager.activePopup != null && manager.activePopup != this)
        {
            manager.activePopup.Hide();
        }
        manager.activePopup = this;
        manager.blackout.SetActive(showBlackout);
        gameObject.SetActive(true);

        float scale = manager.layouts.popupScale;
        transform.localScale = Vector3.zero;
        transform.DOScale(new Vector3(scale, scale, scale), showTime).SetEase(Ease.OutBack).OnComplete(OnShowComplete);
    }

    protected virtual void OnShowComplete()
    {
    }

    public virtual void Hide()
    {
        PopupManager manager = Manager;
        gameObject.SetActive(false);
        if (manager.activePopup == this)
        {
            manager.activePopup = null;
            manager.blackout.SetActive(false);
            // What the popup held back is released on the next frame, when no other popup has
            // opened in its place.
            MapAdapter map = FindObjectOfType<MapAdapter>();
            map.Invoke("TryReleasePending", 0f);
            map.Invoke("TryReleaseLives", 0f);
        }
    }
}
