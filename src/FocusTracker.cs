/*
 * Turns every `Selectable` in the active scene off at once when the app loses focus, and back on
 * `_delay` seconds after focus returns. `_interactable` skips repeated events, and `CancelInvoke`
 * drops a pending switch in the other direction.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FocusTracker : MonoBehaviour
{
    public float _delay = 0.5f;
    private bool _interactable = true;

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            Debug.Log("HAS FOCUS " + _interactable);
            // Losing focus again before `_delay` ends cancels the pending re-enable.
            CancelInvoke("SetNonInteractable");
            if (_interactable) return;
            _interactable = true;
            Invoke("SetInteractable", _delay);
        }
        else
        {
            Debug.Log("HAS NO FOCUS " + _interactable);
            CancelInvoke("SetInteractable");
            if (!_interactable) return;
            _interactable = false;
            SetNonInteractable();
        }
    }

    public void SetInteractable()
    {
        ToggleInteractability(true);
    }

    public void SetNonInteractable()
    {
        ToggleInteractability(false);
    }

    private void ToggleInteractability(bool interactable)
    {
        var allSelectables = Enumerable.Empty<Selectable>();

        var roots = SceneManager.GetActiveScene().GetRootGameObjects();
        for (var i = 0; i < roots.Length; i++)
        {
            // `true` includes inactive objects, so hidden UI is switched as well.
            var selectables = roots[i].GetComponentsInChildren<Selectable>(true);
            allSelectables = allSelectables.Concat(selectables);
        }

        foreach (var selectable in allSelectables)
        {
            // Skips selectables destroyed while the sequence is built lazily.
            if (selectable == null)
            {
                continue;
            }
            selectable.interactable = interactable;
        }
    }
}
