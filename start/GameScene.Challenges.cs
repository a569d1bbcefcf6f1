using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Localization;

public static partial class GameScene
{
    static void BuildChallenges()
    {
        var root = Make("Challenges");
        var controller = Add<ChallengeController>(root);
        controller.Manager = Add<ChallengeManager>(root);
        Add<ChallengeMaster>(root);
        controller.Challenges = Add<ChallengesList>(root);
        controller.Challenges.ChallengePresets = JsonConvert.DeserializeObject<List<ChallengePreset>>(Resources.Load<TextAsset>("ChallengePresets").text);
        foreach (var preset in controller.Challenges.ChallengePresets)
        {
            preset.Picture = preset.Picture2 = preset.Picture3 = Blank("Missiles/" + preset.Id);
        }
        controller.Popups = Object.FindObjectOfType<PopupManager>();
        controller.MarkerPrefab = BuildChallengeMarker(root);
        controller.Timer = BuildChallengeTimer(root);

        controller.NewChallengePopup = Make("NewChallengePopup", root);
        controller.NewChallengeText = ChallengeLabel("Description", controller.NewChallengePopup);
        Add<Button>(Make("Accept", controller.NewChallengePopup));
        Add<Button>(Make("Avoid", controller.NewChallengePopup));
        controller.NewChallengePopup.SetActive(false);
        controller.Notice = ChallengeLabel("ChallengeNotice", root);
        controller.Notice.gameObject.SetActive(false);
    }

    static LocalizedText ChallengeLabel(string name, GameObject parent)
    {
        var go = Make(name, parent);
        Add<Text>(go);
        return Add<LocalizedText>(go);
    }

    static ChallengeMarker BuildChallengeMarker(GameObject parent)
    {
        var go = Make("ChallengeMarker", parent);
        var marker = Add<ChallengeMarker>(go);
        marker.MissileAnimator = Add<Animator>(go);
        marker.Root = Make("Root", go);
        Add<Button>(marker.Root);
        marker.MissilePicture = Add<Image>(Make("Missile", marker.Root));
        marker.ChallengerPicture = Add<Image>(Make("Challenger", marker.Root));
        marker.ChallengerPicture.sprite = Blank("Avatar");
        var status = Make("Status", marker.Root);
        marker.StatusBackground = Add<Image>(status);
        marker.StatusText = Add<Text>(Make("Text", status));
        marker.Status = Add<TextDuplicator>(status);
        marker.Status.texts = new[] { marker.StatusText };
        marker.StatusNormalBackgroundColor = new Color32(0, 0, 0, 160);
        marker.StatusEndingBackgroundColor = new Color32(200, 0, 0, 200);
        marker.StatusNormalTextColor = new Color32(255, 255, 255, 255);
        marker.StatusEndingTextColor = new Color32(255, 220, 0, 255);
        go.SetActive(false);
        return marker;
    }

    static GameplayChallengeTimer BuildChallengeTimer(GameObject parent)
    {
        var go = Make("GameplayChallengeTimer", parent);
        var timer = Add<GameplayChallengeTimer>(go);
        timer.BackImage = Add<Image>(Make("Back", go));
        timer.ProgressBarImage = Add<Image>(Make("Progress", go));
        timer.ProgressBar = timer.ProgressBarImage.rectTransform;
        timer.MissileImage = Add<Image>(Make("Missile", go));
        timer.DescriptionText = ChallengeLabel("Description", go);
        timer.TimerText = Add<Text>(Make("Time", go));
        timer.NormalBackColor = new Color32(40, 40, 40, 200);
        timer.NormalProgressColor = new Color32(80, 200, 80, 255);
        timer.EndingBackColor = new Color32(90, 0, 0, 200);
        timer.EndingProgressColor = new Color32(230, 40, 40, 255);
        go.SetActive(false);
        return timer;
    }
}
