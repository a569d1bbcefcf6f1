using System;
using DG.Tweening;
using UnityEngine.UI;

public partial class Clouds
{
    protected Action _onHidden;

    /// <summary>
    /// Fades the clouds in over the screen; onShown runs once they cover it.
    /// </summary>
    public void Show(Action onShown = null)
    {
        isShowing = true;
        root.gameObject.SetActive(true);
        cloudCanvas.enabled = true;
        PlayTransitionSound();
        Fade(1).OnComplete(() =>
        {
            OnShowingComplete();
            if (onShown != null)
            {
                onShown();
            }
        });
    }

    /// <summary>
    /// Fades the clouds out, after the show when one is running; onHidden runs once they are gone.
    /// </summary>
    public void Hide(Action onHidden = null)
    {
        if (onHidden != null)
        {
            _onHidden = onHidden;
        }
        if (isShowing)
        {
            shouldHide = true;
            return;
        }
        isHiding = true;
        Fade(0).OnComplete(() =>
        {
            DisableClouds();
            Action done = _onHidden;
            _onHidden = null;
            if (done != null)
            {
                done();
            }
        });
    }

    protected Tween Fade(float alpha)
    {
        Tween tween = null;
        foreach (Image cloud in clouds)
        {
            tween = cloud.DOFade(alpha, cloudShowTime);
        }
        return tween;
    }
}
