using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Scrolls the map's content so that a car comes to the middle of the screen.
/// </summary>
public class MapScroller : Singleton<MapScroller>
{
    public RectTransform content;
    public float scrollTime = 1f;

    /// <summary>
    /// A friend without a car on the map leaves the map where it is; onComplete is called anyway.
    /// </summary>
    public void ScrollToFriend(string objectId, Action onComplete)
    {
        CarLogic car = Singleton<MapLocationManager>.Instance.GetCarLogicForUser(objectId);
        if (car == null)
        {
            onComplete();
            return;
        }
        ScrollTo(car.transform, onComplete);
    }

    public void ScrollTo(Transform target, Action onComplete)
    {
        Vector3 start = content.position;
        float end = start.y + Camera.main.transform.position.y - target.position.y;
        DOTween.To(y => content.position = new Vector3(start.x, y, start.z), start.y, end, scrollTime).OnComplete(onComplete);
    }
}
