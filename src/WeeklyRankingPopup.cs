using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Localization;
using System.Linq;

/// <summary>
/// Popup for weekly ranking trophies in places 1 to 3, with a coin reward counted up on screen.
/// </summary>
public class WeeklyRankingPopup : Popup
{
    public Image TrophyImage;
    public Text TrophyDesc;
    public Text RewardSign;

    public Sprite Trophy1;
    public Sprite Trophy2;
    public Sprite Trophy3;

    public string TrophyText1;
    public string TrophyText2;
    public string TrophyText3;

    /// <summary>
    /// Callers set these statics before Show. Reward is cleared once it has been granted.
    /// </summary>
    public static int Position;
    public static int Reward;

    public Material ShareRenderingMaterial;

    public Image shareIconIos;
    public Image shareIconAndroid;
    public Image shareIconWeb;

    public GameObject SnapshotPrefab;

    public override void Show(bool showBlackout)
    {
        if (Position == 1) {
            TrophyImage.sprite = Trophy1;
            TrophyDesc.text = TrophyText1;
        } else if (Position == 2) {
            TrophyImage.sprite = Trophy2;
            TrophyDesc.text = TrophyText2;
        } else if (Position == 3) {
            TrophyImage.sprite = Trophy3;
            TrophyDesc.text = TrophyText3;
        } else {
            // Positions outside 1 to 3 hide the popup and show nothing.
            Hide();
            return;
        }

        shareIconIos.enabled = false;
        shareIconAndroid.enabled = true;
        shareIconWeb.enabled = false;

        RewardSign.text = "0";
        SoundManager.PlaySound(SoundClip.Unlock, false, false, 1.0f);
        
        base.Show(showBlackout);
    }

    protected override void OnShowComplete() {
        base.OnShowComplete();

        var newValue = Reward;
        // Counts the label from 0 up to Reward over 2 seconds, truncating each value to an int.
        DOTween.To((x) => {
            RewardSign.text = ((int)x).ToString();
        }, 0f, newValue, 2f).SetEase(Ease.OutSine).OnStart(() => SoundManager.PlaySound(SoundClip.CollectCoins));

        // The coins are granted 0.2 seconds after showing, independently of the count-up
        // animation.
        Invoke("GiveReward", 0.2f);
    }

    public void GiveReward() {
        if (Reward > 0) {
            StoreController.GiveCoinsPending(Reward);
        } 
        
        // Reset to zero so a later showing or call cannot grant the same reward twice.
        Reward = 0;
    }

    public void OnSharePressed()
    {
        var snapshotLayout = SnapshotPrefab.GetComponent<SnapshotBooth.ISnapshotable>() as WeeklyRankingSnapshot;
        if (snapshotLayout == null) {
            Debug.LogError("Error sharing weekly ranking. SnapshotPrefab must have a component implementing SnapshotBooth.ISnapshotable");
            return;
        }

        WeeklyRankingSnapshot.Icon = TrophyImage.sprite;
        // "{x}" in the localized title is replaced with the ranking position.
        WeeklyRankingSnapshot.Title = LocalizationManager.Instance.GetLocalizedString("share_weekly_snapshot_text").Replace("{x}", Position.ToString());

        var snapshotLayoutInstance = Instantiate(SnapshotPrefab);
        var snapshotBooth = FindObjectOfType<SnapshotBooth.SnapshotBooth>();
        // The instance is destroyed only after the booth's callback has delivered the snapshot.
        snapshotBooth.SnapshotIt(snapshotLayoutInstance.GetComponent<SnapshotBooth.ISnapshotable>(), snapshot => {
            Destroy(snapshotLayoutInstance);
            string title = LocalizationManager.Instance.GetLocalizedString("weekly_ranking") + "!";
            string text = LocalizationManager.Instance.GetLocalizedString("share_weekly_rank_text");
            SPShareUtility.ShareMedia(title, text, snapshot);
        });
    }

    public IEnumerator TextureFromSprite() {
        Sprite sprite = TrophyImage.sprite;
        Material material = ShareRenderingMaterial;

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
        Graphics.Blit(sprite.texture, tmp, material);
        // Getting back textures the standard way
        var previous = RenderTexture.active;
        RenderTexture.active = tmp;
        // White background
        var newText = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height, TextureFormat.ARGB32, false);
        // One opaque white pixel per texel of the sprite rect, so transparent areas come out
        // white.
        int pixels_count = newText.width * newText.height;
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
        newText.ReadPixels(textureRect, (int)sprite.textureRectOffset.x, (int)sprite.textureRectOffset.y);
        newText.Apply();
        // Restores the previous render target and returns the temporary texture after the read.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(tmp);

        SPShareUtility.ShareMedia("Achievement Unlocked!", "I just unlocked a new achievement on Springfield Mania! #springfieldmania share.example/app", newText);
    }
}
