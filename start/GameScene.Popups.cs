using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class GameScene
{
    // The snapshot layouts (inactive prefabs) that GameplayLayout, VehiclePopup and WeeklyRankingPopup instantiate.
    static GameObject QuestionSnapshotPrefab, VehicleSnapshotPrefab, WeeklyRankingSnapshotPrefab;

    static void BuildPopups()
    {
        var layouts = Add<LayoutManager>(Make("LayoutManager"));

        var popupsObject = Make("Popups");
        var popups = Add<PopupManager>(popupsObject);
        popups.layouts = layouts;
        popups.blackout = Make("Blackout", popupsObject);
        Add<Image>(popups.blackout);
        popups.blackout.SetActive(false);

        var achievement = MakePopup<AchievementPopup>("AchievementPopup", popupsObject);
        achievement.nameText = Add<Text>(Make("Name", achievement.gameObject));
        achievement.descriptionText = PopupLabel("Description", achievement.gameObject, null);
        achievement.image = Add<Image>(Make("Image", achievement.gameObject));
        achievement.rewardText = Add<Text>(Make("Reward", achievement.gameObject));

        var result = MakePopup<ChallengeResult>("ChallengeResult", popupsObject);
        result.caption = PopupLabel("Caption", result.gameObject, null);
        result.coinsText = Add<Text>(Make("Coins", result.gameObject));
        result.hintsText = Add<Text>(Make("Hints", result.gameObject));
        result.donutsText = Add<Text>(Make("Donuts", result.gameObject));
        result.livesText = Add<Text>(Make("Lives", result.gameObject));

        var lives = MakePopup<LivesPopup>("LivesPopup", popupsObject);
        lives.reasonText = PopupLabel("Reason", lives.gameObject, null);

        var profile = MakePopup<ProfilePopup>("ProfilePopup", popupsObject);
        profile.levelText = Add<Text>(Make("Level", profile.gameObject));

        popups.popups = new[]
        {
            PopupOf(PopupType.AchievementsPopup, achievement),
            PopupOf(PopupType.ChallengeResult, result),
            PopupOf(PopupType.Congratulations, PlainPopup("Congratulations", popupsObject, "popup_congratulations")),
            PopupOf(PopupType.CoinShop, PlainPopup("CoinShop", popupsObject, "popup_coin_shop")),
            PopupOf(PopupType.HintShop, PlainPopup("HintShop", popupsObject, "popup_hint_shop")),
            PopupOf(PopupType.LiveShop, lives),
            PopupOf(PopupType.ChallengeVehicleRecovery, PlainPopup("ChallengeVehicleRecovery", popupsObject, "popup_vehicle_recovery")),
            PopupOf(PopupType.Messages, PlainPopup("Messages", popupsObject, "popup_messages")),
            PopupOf(PopupType.Profile, profile)
        };
        foreach (var entry in popups.popups)
        {
            entry.popup.gameObject.SetActive(false);
        }

        var controller = Add<GameController>(Make("GameController"));
        controller.content = (RectTransform)controller.transform;

        var flyObject = Make("RandomFly");
        var fly = Add<RandomFly>(flyObject);
        fly.flier = Make("Flier", flyObject).transform;
        Add<Image>(fly.flier.gameObject).sprite = Blank("Map/flier");
        fly.waypoints = Enumerable.Range(0, 3).Select(i => Make("Waypoint" + i, flyObject).transform).ToArray();
        for (int i = 0; i < fly.waypoints.Length; i++)
        {
            fly.waypoints[i].position = new Vector3(i * 300f, (i % 2) * 200f, 0f);
        }

        Add<SnapshotBooth.SnapshotBooth>(Make("SnapshotBooth"));

        var question = SnapshotLayout<QuestionSnapshot>("QuestionSnapshot");
        question.iconImage = Add<Image>(Make("Icon", question.gameObject));
        question.questionText = Add<Text>(Make("Question", question.gameObject));
        question.answerTexts = Enumerable.Range(1, 4).Select(i => Add<Text>(Make("Answer" + i, question.gameObject))).ToArray();
        QuestionSnapshotPrefab = question.gameObject;

        var vehicle = SnapshotLayout<VehicleSnapshot>("VehicleSnapshot");
        vehicle.iconImage = Add<Image>(Make("Icon", vehicle.gameObject));
        vehicle.titleText = Add<Text>(Make("Title", vehicle.gameObject));
        VehicleSnapshotPrefab = vehicle.gameObject;

        var weekly = SnapshotLayout<WeeklyRankingSnapshot>("WeeklyRankingSnapshot");
        weekly.iconImage = Add<Image>(Make("Icon", weekly.gameObject));
        weekly.titleText = Add<Text>(Make("Title", weekly.gameObject));
        WeeklyRankingSnapshotPrefab = weekly.gameObject;

        foreach (var prefab in new[] { QuestionSnapshotPrefab, VehicleSnapshotPrefab, WeeklyRankingSnapshotPrefab })
        {
            prefab.SetActive(false);
        }

        var sound = Add<SoundManager>(Make("SoundManager"));
        sound.sounds = System.Enum.GetValues(typeof(SoundClip)).Cast<SoundClip>().Select(clip => new Sound
        {
            name = clip.ToString(),
            clip = new AudioClip { name = clip.ToString() },
            type = clip,
            effect = clip != SoundClip.MapMusic
        }).ToArray();

        var ui = Make("UIBehaviours");
        Add<AddSoundToButtons>(ui).pressSound = SoundClip.ItemPress;
        Add<FocusTracker>(ui);
        Add<QualityChanger>(ui);
        Add<EventSystem>(Make("EventSystem"));

        var cursor = Add<CursorSwitcher>(Make("CursorSwitcher"));
        cursor.DefaultCursor = Resources.Load<Texture2D>("Cursors/default");
        cursor.GrabCursor = Resources.Load<Texture2D>("Cursors/grab");
        cursor.PointerCursor = Resources.Load<Texture2D>("Cursors/pointer");
        cursor.GrabCursorTags = new[] { "Map" };
        cursor.PointerCursorTags = new[] { "Button" };

        var catcherObject = Make("ClickCatcher");
        var catcher = Add<ClickCatcher>(catcherObject);
        catcher.BoundingImages = new[] { Add<Image>(Make("Bounds", catcherObject)) };

        var menu = Make("MainMenu");
        var scaler = Add<MainMenuScaler>(menu);
        scaler.Layouts = layouts;
        scaler.ObjectsToScale = new[] { (RectTransform)Make("TopMenu", menu).transform, (RectTransform)Make("BottomMenu", menu).transform };

        var reporter = Make("Reporter");
        Add<Reporter>(reporter);
        Add<ReporterGUI>(reporter);

        Add<Rotate>(Make("Rotate"));

        var particles = Make("Particles");
        var order = Add<ParticleSystemOrder>(particles);
        order.system = Add<ParticleSystem>(particles);
        Add<Renderer>(particles);
        order.zOrder = 10;

        var avatarObject = Make("MapExtraAvatar");
        var avatar = Add<MapExtraAvatar>(avatarObject);
        Add<Image>(avatarObject).sprite = Blank("Map/extra_avatar");
        avatar.ButtonComponent = Add<Button>(avatarObject);
        avatar.UserFbId = "extra_avatar";
    }

    static T MakePopup<T>(string name, GameObject parent) where T : Popup
    {
        var popup = Make(name, parent);
        Add<Image>(popup);
        return Add<T>(popup);
    }

    // A popup with no class of its own: it shows its localized text.
    static Popup PlainPopup(string name, GameObject parent, string stringId)
    {
        var popup = MakePopup<Popup>(name, parent);
        PopupLabel("Text", popup.gameObject, stringId);
        return popup;
    }

    static LocalizedText PopupLabel(string name, GameObject parent, string stringId)
    {
        var label = Make(name, parent);
        Add<Text>(label);
        var localized = Add<LocalizedText>(label);
        if (stringId != null)
        {
            localized.text = stringId;
        }
        return localized;
    }

    static PopupManager.PopupEntry PopupOf(PopupType type, Popup popup)
    {
        return new PopupManager.PopupEntry { type = type, popup = popup };
    }

    static T SnapshotLayout<T>(string name) where T : MonoBehaviour
    {
        var layout = Make(name);
        ((RectTransform)layout.transform).sizeDelta = new Vector2(1200f, 630f);
        return Add<T>(layout);
    }
}
