using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An inner scroll view; parent is the outer scroller that its drags are handed to.
/// </summary>
public class ScrollRectEx : ScrollRect
{
    public RectTransform parent;
}
