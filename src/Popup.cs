using DG.Tweening;
using UnityEngine;

/// <summary>
/// A popup of the scene, inactive until shown. Show scales it in and then calls OnShowComplete;
/// Hide closes it.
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
        }
    }
}
