using DG.Tweening;
using Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an unlocked achievement: its name, description, image and coin reward. Callers set the
/// statics before PopupShow(PopupType.AchievementsPopup).
/// </summary>
public class AchievementPopup : Popup
{
    /// <summary>
    /// Counts the reward up once the popup is shown; cleared after each showing.
    /// </summary>
    public static bool AnimateReward;

    private static Achievement _achievement;

    public Text nameText;
    public LocalizedText descriptionText;
    public Image image;
    public Text rewardText;

    public static void SetAchievement(Achievement a)
    {
        _achievement = a;
    }

    public override void Show(bool showBlackout)
    {
        nameText.text = _achievement.Name;
        descriptionText.text = _achievement.DescriptionStringId;
        image.sprite = _achievement.Image;
        rewardText.text = AnimateReward ? "0" : _achievement.Reward.ToString();

        base.Show(showBlackout);
    }

    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        if (AnimateReward)
        {
            AnimateReward = false;
            DOTween.To((x) => {
                rewardText.text = ((int)x).ToString();
            }, 0f, _achievement.Reward, 1f).SetEase(Ease.OutSine).OnStart(() => SoundManager.PlaySound(SoundClip.CollectCoins));
        }
    }
}
