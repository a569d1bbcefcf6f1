/*
 * Holds the cloud overlay, collecting its child images on Awake and registering itself with
 * GameplayManager. A hide requested while showing is deferred through shouldHide until showing
 * completes, and DisableClouds turns off the raycaster and root.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Random = UnityEngine.Random;

public partial class Clouds : MonoBehaviour
{
    public float cloudShowTime = 1.25f;
    public RectTransform root;

    protected Image[] clouds;
    public GraphicRaycaster cloudCanvas;
    public bool isShowing;
    public bool isHiding;

    protected bool shouldHide;

    private void Awake()
    {
        clouds = GetComponentsInChildren<Image>();
        GameplayManager.instance.clouds = this;
    }
    
    protected void OnShowingComplete()
    {
        isShowing = false;

        // A pending hide runs only after showing ends, and clearing the flag first keeps it from
        // firing twice.
        if (shouldHide)
        {
            shouldHide = false;
            Hide();
        }
    }

    protected void DisableClouds() {
        cloudCanvas.enabled = false;

        //disable cloud container
        root.gameObject.SetActive(false);

        isHiding = false;
    }

    public void PlayTransitionSound()
    {
    }
}
