// Stands in for the Everyplay SDK's EveryplayThumbnails component: keeps blank thumbnails of the last recording.
using UnityEngine;

public class EveryplayThumbnails : MonoBehaviour
{
    public int thumbnailCount = 4;
    public int thumbnailWidth = 160;
    public int thumbnailHeight = 120;

    public int availableThumbnailCount { get; private set; }
    public Texture2D[] thumbnailTextures { get; private set; } = new Texture2D[0];

    void OnEnable()
    {
        Everyplay.RecordingStarted += OnRecordingStarted;
        Everyplay.RecordingStopped += OnRecordingStopped;
    }

    void OnDisable()
    {
        Everyplay.RecordingStarted -= OnRecordingStarted;
        Everyplay.RecordingStopped -= OnRecordingStopped;
    }

    void OnRecordingStarted()
    {
        availableThumbnailCount = 0;
    }

    void OnRecordingStopped()
    {
        thumbnailTextures = new Texture2D[thumbnailCount];
        for (int i = 0; i < thumbnailCount; i++)
        {
            thumbnailTextures[i] = new Texture2D(thumbnailWidth, thumbnailHeight, TextureFormat.ARGB32, false);
        }
        availableThumbnailCount = thumbnailCount;
    }
}
