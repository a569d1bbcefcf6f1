// Stands in for the native share plugin's SPShareUtility: records and logs what is shared instead of opening a share sheet.
using System.Collections.Generic;
using UnityEngine;

public static class SPShareUtility
{
    public static readonly List<(string caption, string message, Texture2D texture)> Shared = new List<(string, string, Texture2D)>();

    static SPShareUtility()
    {
        EngineHost.Resetting += Shared.Clear;
    }

    public static void ShareMedia(string caption, string message, Texture2D texture)
    {
        Shared.Add((caption, message, texture));
        Debug.Log("Shared: " + caption + " / " + message);
    }
}
