/*
 * At Start, scales each listed RectTransform uniformly to the layout's popup scale times 0.735.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuScaler : MonoBehaviour {

	public RectTransform[] ObjectsToScale;

	public LayoutManager Layouts;

	void Start()
	{
		foreach(var r in ObjectsToScale)
		{
			var scale = Layouts.popupScale * 0.735f;
			r.localScale = new Vector3(scale, scale, scale);
		}
	}
}
