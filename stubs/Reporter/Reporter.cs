// Stands in for the Reporter log viewer asset: draws nothing, only counts the draws it was asked for.
using UnityEngine;

public class Reporter : MonoBehaviour
{
    public int drawCount { get; private set; }

    public void OnGUIDraw()
    {
        drawCount++;
    }
}
