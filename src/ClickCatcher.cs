/*
 * On each left-button release, invokes `OnClickOutside` only when the pointer lies outside every
 * rectangle in `BoundingImages`.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ClickCatcher : MonoBehaviour
{
    public ClickCatcher ()
    {

    }

    public Image[] BoundingImages;

    public Action OnClickOutside;

	void Update () {
		if (Input.GetMouseButtonUp(0))
		{
			Vector2 mousePos = Input.mousePosition;

			var found = false;
			foreach (var image in BoundingImages)
			{
				// The test uses screen space with no camera. One hit anywhere marks the click as
				// inside.
				if (RectTransformUtility.RectangleContainsScreenPoint(image.rectTransform, mousePos))
				{
					found = true;
				}
			}

			if (!found)
			{
				if (OnClickOutside != null)
				{
					OnClickOutside();
				}
			}
		}
	}
}
