/*
 * Applies a Unity quality level, expensive changes included; CheckQuality does nothing.
 */
using UnityEngine;

public class QualityChanger : MonoBehaviour {

    public static void SetQuality (int quality)
    {
        QualitySettings.SetQualityLevel(quality, true);
    }

    public static void CheckQuality()
    {
    }
}
