using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Opens the scene's popups by type; one popup is open at a time.
/// </summary>
public class PopupManager : MonoBehaviour
{
    [Serializable]
    public class PopupEntry
    {
        public PopupType type;
        public Popup popup;
    }

    /// <summary>
    /// False while a challenge result is being released, which holds back other popups.
    /// </summary>
    public static bool AllowPopups = true;

    public Popup activePopup;

    public PopupEntry[] popups;

    public GameObject blackout;

    public LayoutManager layouts;

    public bool CanDisplayPopup()
    {
        return AllowPopups && activePopup == null;
    }

    /// <summary>
    /// A challenge result plays on the map, so it also waits for the map to be on screen.
    /// </summary>
    public bool CanReleaseChallenge()
    {
        return CanDisplayPopup() && layouts.currentLayout == null;
    }

    public void PopupShow(PopupType type)
    {
        popups.First(p => p.type == type).popup.Show(true);
    }

    public void PopupDisplay(int index)
    {
        PopupShow((PopupType)index);
    }
}
