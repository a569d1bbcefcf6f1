using UnityEngine;

/// <summary>
/// Initializes OneSignal at startup and stores this device's player id for SendPushRequest.
/// </summary>
public class InitPush : MonoBehaviour {

	void Start () {
		// Call OneSignal.Init when you are ready for your user to be prompted for push.
		OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification);
		
		// Get the OneSignal user id
		OneSignal.GetIdsAvailable(IdsAvailable);
	}
	
	private static void HandleNotification(string message, System.Collections.Generic.Dictionary<string, object> additionalData, bool isActive) {

	}

	private void IdsAvailable(string playerID, string pushToken) {
		// SendPushRequest reads this key as the push recipient.
		PlayerPrefs.SetString("PlayerID", playerID);
	}
}
