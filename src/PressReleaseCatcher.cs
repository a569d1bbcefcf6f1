/*
 * Turns pointer presses into two callbacks. The up callback fires on a release that is not a drag.
 * The down callback fires only if the press is held for 0.1 seconds, because the release cancels
 * the pending delayed call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class PressReleaseCatcher : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {

    public Action OnPointerDownCallback;
    public Action OnPointerUpCallback;
    public Selectable Button;

    public void OnPointerDown(PointerEventData eventData) {
        if (Button != null) {
            if (!Button.IsInteractable() || !Button.enabled)
                return;
        }

        // With no Button assigned, the interactable checks are skipped.
        Invoke("DownSound", 0.1f);
    }

    public void OnPointerUp(PointerEventData eventData) {
        CancelInvoke("DownSound");

        if (Button != null) {
            if (!Button.IsInteractable() || !Button.enabled)
                return;
        }

        if (eventData.dragging)
            return;

        if (OnPointerUpCallback != null) {
            OnPointerUpCallback();
        }
    }

    public void DownSound() {
        if (OnPointerDownCallback != null) {
            OnPointerDownCallback();
        }
    }
}
