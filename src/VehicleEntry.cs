using System;
using UnityEngine;

/// <summary>
/// One vehicle of the catalogue. recoveryFactor and livesDamage are negative where the challenge's
/// own values are kept.
/// </summary>
[Serializable]
public class VehicleEntry
{
    public string id;
    public string name;
    public string shadow;
    public float recoveryFactor = -1f;
    public int livesDamage = -1;
    public float scaleFactor = 1f;

    public Sprite imageShadowDown
    {
        get { return string.IsNullOrEmpty(shadow) ? null : Resources.Load<Sprite>("Vehicles/" + shadow); }
    }
}
