/*
 * Opens the profile popup for the stored Facebook id when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapExtraAvatar : MonoBehaviour {

	public string UserFbId;
	public Button ButtonComponent;

	public void OnItemPressed()
	{
		ProfilePopup.ShowForUser(UserFbId);
    }
}
