/*
 * Cycles Everyplay thumbnails as a looping crossfade. `OnEnable` crops each texture to a centred
 * square sprite, then `DispalyNext` shows the current sprite in `Underlay` and fades the next one
 * in on `Overlay`, calling itself again on completion.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EveryplayThumbnailDisplay : MonoBehaviour
{
    public Image Overlay;
    public Image Underlay;

    private Sprite[] _thumbnailSprites;
    private int _currentSprite;

    public float Interval = 2f;
    public float TransitionTime = 1f;

    private void OnEnable()
    {
        var et = FindObjectOfType<EveryplayThumbnails>();

        // With no thumbnails the loop never starts.
        if (et == null || et.availableThumbnailCount <= 0)
            return;

        _thumbnailSprites = new Sprite[et.availableThumbnailCount];
        for (int i = 0; i < et.availableThumbnailCount; i++)
        {
            _thumbnailSprites[i] = CreateSpriteFromTexture(et.thumbnailTextures[i]);
        }

        DispalyNext();
    }

    /// <summary>
    /// Ends the fade loop, so a later OnEnable starts the only one.
    /// </summary>
    private void OnDisable()
    {
        Overlay.DOKill();
    }

    private static Sprite CreateSpriteFromTexture(Texture2D texture)
    {
        if (texture == null)
            return null;

        // A 640x480 texture is cropped to a 480 square at x offset 80.
        var isLandscape = texture.height > texture.width;

        var smallerSide = isLandscape ? texture.width : texture.height;

        var h = smallerSide;
        var w = smallerSide;

        var xOffset = isLandscape ? 0 : 0.5f * (texture.width - w);
        var yOffset = isLandscape ? 0.5f * (texture.height - h) : 0;
        var rect = new Rect(xOffset, yOffset, w, h);

        return Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
    }

    public void DispalyNext()
    {
        Underlay.sprite = _thumbnailSprites[_currentSprite];
        _currentSprite++;
        if (_currentSprite >= _thumbnailSprites.Length)
        {
            _currentSprite = 0;
        }

        // With 3 sprites, Underlay/Overlay run 0/1, 1/2, then 2/0.
        Overlay.sprite = _thumbnailSprites[_currentSprite];
        Overlay.color = new Color(Overlay.color.r, Overlay.color.g, Overlay.color.b, 0);
        // The overlay stays transparent for `Interval` seconds, then fades in over
        // `TransitionTime`.
        Overlay.DOFade(1, TransitionTime).SetDelay(Interval).OnComplete(DispalyNext);
    }

}
