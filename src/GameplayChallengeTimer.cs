/*
 * Shows the active challenge's countdown, description and missile picture. Start binds the current
 * challenge only when it is Active. Update then reads the remaining time each frame, switches to
 * the ending colours once, and redraws the text and progress bar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Localization;

public class GameplayChallengeTimer : MonoBehaviour
{
    public string Description = "Get to level {x} before time expired to avoid missile.";
    public Color32 NormalBackColor;
    public Color32 NormalProgressColor;
    public Color32 EndingBackColor;
    public Color32 EndingProgressColor;

    public RectTransform ProgressBar;
    public Image ProgressBarImage;
    public Image BackImage;
    public Image MissileImage;
    public LocalizedText DescriptionText;
    public Text TimerText;

    private Challenge _challenge;
    private float _prevChallengeTime;
    private bool _isTimeEnding;
    private void Start()
    {
        var challenge = Singleton<ChallengeController>.Instance.Manager.ActiveChallenge;

        if (challenge == null || challenge.status != Challenge.ChallengeStatus.Active)
        {
            return;
        }

        Show(challenge);
    }

    public void Show(Challenge challenge)
    {
        _challenge = challenge;
        // The level is shown one higher than targetLevel, so a target of 4 displays 5.
        DescriptionText.ReplaceAndLocalize("new_challenge_desc", (challenge.targetLevel + 1).ToString());
        MissileImage.sprite = Singleton<ChallengeController>.Instance.Challenges.TryGetById(challenge.challengePresetId, challenge.coinsReward).Picture;
        _isTimeEnding = false;
        BackImage.color = NormalBackColor;
        ProgressBarImage.color = NormalProgressColor;
    }

    private void Update()
    {
        if (_challenge == null)
        {
            return;
        }

        if (!Singleton<ChallengeController>.Instance.IsChallengeActive)
        {
            return;
        }

        var currentTime = Singleton<ChallengeController>.Instance.Manager.ChallengeTimer;

        // A negative timer reading is replaced by the last frame's value, so the display holds
        // instead of showing negative time.
        if (currentTime < 0f)
        {
            currentTime = _prevChallengeTime;
        }

        // This switch happens once per Show, at 10 seconds or less, and Show resets it to the
        // normal colours.
        if (!_isTimeEnding && currentTime <= 10)
        {
            _isTimeEnding = true;
            BackImage.color = EndingBackColor;
            ProgressBarImage.color = EndingProgressColor;
        }

        _prevChallengeTime = currentTime;
        int time = _challenge.challengeTime;

        // The time is cut to whole seconds, so 75.6 becomes 01:15.
        var timeSpan = new TimeSpan(0, 0, (int) currentTime);
        TimerText.text = string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
        // The bar fills as time runs out: with challengeTime 120 and 30 left, the scale is 1 -
        // 0.25 = 0.75.
        var progress = 1 - (currentTime / time);
        ProgressBar.localScale = new Vector3(progress, 1, 1);
    }
}
