/*
 * Popup that shows a vehicle as added, locked or unlocked and lets the player share it. Callers
 * set the static fields before Show, which picks the big or small layout from showType, fills it,
 * turns on a shadow for two vehicle ids and runs the base show. Sharing instantiates a snapshot
 * prefab, has the scene's SnapshotBooth render it and passes the result to the share call.
 */
using System;
using System.Collections;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class VehiclePopup : Popup
{
	/// <summary>
	/// These are static, so they persist between popups and must be set before each Show;
	/// vehicleEntry is also read by ShowHardcodedShadows and OnSharePressed.
	/// </summary>
	public static ShowType showType;
	public static Sprite vehicleImage;
	public static VehicleEntry vehicleEntry;
	public static string captionText;

	public LocalizedText titleLabel;

	public RectTransform smallRoot;
	public RectTransform bigRoot;
	public Text smallCaption;
	public LocalizedText smallText;
	public Image smallImage;
	public Text bigCaption;
	public Text bigText;
	public Image bigImage;

	public Image shareIconIos;
	public Image shareIconAndroid;
	public Image shareIconWeb;
	public RectTransform shareButton;

	public Material RenderVehicleMaterial;

	public Image BalloonShadow;

	public Image SpaceshipShadow;

	public GameObject SnapshotPrefab;
	
	public enum ShowType
	{
		Added,
		Locked,
		Unlocked,
	}
	
	public override void Show(bool showBlackout)
	{
		switch (showType)
		{
			case ShowType.Added:
				// Added and Locked use the big layout, and Locked clears the caption; Unlocked
				// switches to the small layout, shows only the Android share icon and plays the
				// unlock sound.
				titleLabel.text = "vehicle_added";
                smallRoot.gameObject.SetActive(false);
                bigRoot.gameObject.SetActive(true);
				bigCaption.text = captionText;
				bigImage.sprite = vehicleImage;
				bigText.text = "vehicle_added_desc";
                ShowHardcodedShadows();
				break;
			case ShowType.Locked:
				titleLabel.text = "vehicle_locked";
                smallRoot.gameObject.SetActive(false);
                bigRoot.gameObject.SetActive(true);
                bigCaption.text = String.Empty;
				bigImage.sprite = vehicleImage;
				bigText.text = "vehicle_locked_desc";
                ShowHardcodedShadows();
				break;
			case ShowType.Unlocked:
				titleLabel.text = "vehicle_unlocked";
                smallRoot.gameObject.SetActive(true);
                bigRoot.gameObject.SetActive(false);
                smallCaption.text = captionText;
                smallImage.sprite = vehicleImage;
				smallText.text = "vehicle_unlocked_desc";
                shareIconIos.enabled = false;
                shareIconAndroid.enabled = true;
                shareIconWeb.enabled = false;
                ShowHardcodedShadows();
                SoundManager.PlaySound(SoundClip.Unlock, false, false, 1.0f);

                break;
			default:
				// Reached only by a showType cast from an integer outside the three members.
				throw new ArgumentOutOfRangeException();
		}

		base.Show(showBlackout);
	}

    public void OnSharePressed()
    {
        // The prefab's component must be a VehicleSnapshot, not just any ISnapshotable, because
        // its static fields are filled next.
        var snapshotLayout = SnapshotPrefab.GetComponent<SnapshotBooth.ISnapshotable>() as VehicleSnapshot;
        if (snapshotLayout == null) {
            Debug.LogError("Error sharing achievement. SnapshotPrefab must have a component implementing SnapshotBooth.ISnapshotable");
            return;
        }

        // These are static fields on VehicleSnapshot, set before the copy is made.
        VehicleSnapshot.Icon = vehicleImage;
        VehicleSnapshot.Title = vehicleEntry.name;
        VehicleSnapshot.ScaleFactor = vehicleEntry.scaleFactor;

        var snapshotLayoutInstance = Instantiate(SnapshotPrefab);
        var snapshotBooth = FindObjectOfType<SnapshotBooth.SnapshotBooth>();

        snapshotBooth.SnapshotIt(snapshotLayoutInstance.GetComponent<SnapshotBooth.ISnapshotable>(), (snapshot) => {
            // The instance is destroyed as soon as the booth returns the snapshot, before sharing.
            Destroy(snapshotLayoutInstance);
            string unlocked = LocalizationManager.Instance.GetLocalizedString("vehicle_unlocked");
            string achievementText = LocalizationManager.Instance.GetLocalizedString("share_vehicle_text");
            FacebookController.ShareMedia(unlocked, achievementText, snapshot);
        });
    }

    public IEnumerator TextureFromSprite() {
        Sprite sprite = vehicleImage;

        Material material = RenderVehicleMaterial;

        // We need to wait for end of frame for classic OpenGL, which Android is using
        // Wait for end of frame is required for Direct3D since it does not have texture origin problem
        // Metal works fine also without this line
        yield return new WaitForEndOfFrame();

        // Applying the material in blit
        var tmp = RenderTexture.GetTemporary(
                    sprite.texture.width,
                    sprite.texture.height,
                    0,
                    RenderTextureFormat.Default,
                    RenderTextureReadWrite.Linear);
        // Renders the whole sprite sheet through the material into a temporary target the size of
        // the sheet; ReadPixels later copies the sprite's own rectangle out of it.
        Graphics.Blit(sprite.texture, tmp, material);
        // Getting back textures the standard way
        var previous = RenderTexture.active;
        RenderTexture.active = tmp;
        // White background
        var newText = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height, TextureFormat.ARGB32, false);
        int pixels_count = newText.width * newText.height;
        // Fills the new texture white first, so pixels the sprite rectangle does not cover stay
        // white; a 128 by 64 sprite needs 8192 pixels.
        Color32[] pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), pixels_count).ToArray();
        newText.SetPixels32(0, 0, newText.width, newText.height, pixels);
        Rect textureRect = sprite.textureRect;
        // Check for the Metal render texture padding problem on Unity 5.3, fixed in later versions
        // As of 5.4.1f1 this problem is still present
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Metal)
        {
            // We need to reverse Y, as Metal textures have origin in the bottom left, not top left
            // Set height to texture height with padding, subtract adjusted Y, subtract height
            textureRect.y = sprite.texture.height - textureRect.y - textureRect.height;
        }
        // Metal flip example: sheet height 512, rect y 100 and height 200 give y = 512 - 100 - 200
        // = 212.
        newText.ReadPixels(textureRect, (int)sprite.textureRectOffset.x, (int)sprite.textureRectOffset.y);
        newText.Apply();
        // The previous active target is restored before the temporary one is released, so later
        // rendering is unaffected.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(tmp);

        FacebookController.ShareMedia("Vehicle Unlocked!", "I just unlocked a new vehicle on Springfield Mania! #springfieldmania", newText);
    }

    public void ShowHardcodedShadows() {
        // Without a shadow sprite on the entry, nothing changes; only the two listed ids get a
        // shadow, and here the images are only turned on, never off.
        if (vehicleEntry.imageShadowDown == null)
            return;

        if (vehicleEntry.id == "a_hotairballoon") {
            if (BalloonShadow == null)
                return;

            BalloonShadow.sprite = vehicleEntry.imageShadowDown;
            BalloonShadow.gameObject.SetActive(true);
        }

        if (vehicleEntry.id == "a_spaceship") {
            if (SpaceshipShadow == null)
                return;
            SpaceshipShadow.sprite = vehicleEntry.imageShadowDown;
            SpaceshipShadow.gameObject.SetActive(true);
        }
    }
}
