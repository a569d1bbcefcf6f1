// The start: plays the Unity engine's part on the engine stand-in. It builds the game's scene as the
// scene file would (blank placeholders for art) and runs the frame loop, printing the log.
using System.Collections.Generic;
using System.Linq;
using Localization;
using Newtonsoft.Json;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public static class GameScene
{
    public static void Main(string[] args)
    {
        // The run length in seconds comes from the first argument, parsed with the current
        // culture, and defaults to 20.
        float seconds = args.Length > 0 ? float.Parse(args[0]) : 20f;
        Build();
        EngineHost.Run(seconds);
        // Reports the player's stored level and how many errors the Debug log collected during the
        // run.
        System.Console.WriteLine("Ran " + seconds + " s of frames; level " + ParseManager.user.GetData<int>("gameplayLevel") + ", " + Debug.Errors.Count + " errors logged.");
    }

    /// <summary>
    /// Resets the stand-ins and builds the game's scene; Awake and OnEnable run when it is built,
    /// Start on the first frame.
    /// </summary>
    public static void Build()
    {
        // Clears the host's state so Build can run more than once in one process.
        EngineHost.Reset();
        // The push sender's API URL is whatever OneSignal.StartService returns, set before any
        // scene object exists.
        SendPushRequest.ApiUrl = OneSignal.StartService();
        // The builders run in a fixed order because later ones use objects from earlier ones.
        // BuildGameplay needs the LayoutManager and question snapshot made in BuildPopups.
        // BuildChallenges finds the PopupManager. BuildMap needs the shop from BuildVehicles and
        // the ChallengeController from BuildChallenges.
        EngineHost.LoadScene(() =>
        {
            // The player object comes first; it holds ParseManager, whose user row the statistics
            // and vehicle code read.
            BuildPlayer();
            BuildAchievements();
            BuildPopups();
            BuildGameplay();
            BuildVehicles();
            BuildChallenges();
            BuildMap();
            BuildCore();
        });
    }

    static void BuildPlayer()
    {
        // ParseManager, localization and the lives counter share one root object.
        var player = Make("Player");
        Add<ParseManager>(player);
        Add<Localization.LocalizationManager>(player);
        Add<LivesCounter>(player);
    }

    static void BuildCore()
    {
        var core = Make("Core");
        // The core components share one root object and are built after everything they may look
        // up.
        Add<ExtraParseInitialization>(core);
        Add<Config>(core);
        Add<InitPush>(core);
    }

    static GameObject Make(string name, GameObject parent = null)
    {
        // An object without a parent becomes a scene root.
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform);
        }
        return go;
    }

    static T Add<T>(GameObject go) where T : Component
    {
        // Returns the new component so a builder can set its fields in the same statement.
        return go.AddComponent<T>();
    }

    static Sprite Blank(string name)
    {
        // Loads a sprite from Resources by path, one path per image, e.g. "Powerups/hint".
        return Resources.Load<Sprite>(name);
    }

    static void BuildAchievements()
    {
        // EventManager exists before GameplayStatistics. GameplayStatistics adds itself to
        // EventManager.Instance.Visitors in its Start on the first frame.
        Add<RenreVia.EventManager>(Make("EventManager"));
        Add<GameplayStatistics>(Make("GameplayStatistics"));
        Add<Ranks>(Make("Ranks"));

        var managerObject = Make("AchievementManager");
        // The sprite holder is a child of the achievement manager and reads its sprites from
        // AchievementManager.AchievementResourcesPath.
        var sprites = Add<VehiclesHolder>(Make("AchievementSprites", managerObject));
        sprites.ResourcesPath = AchievementManager.AchievementResourcesPath;
        Add<AchievementManager>(managerObject).AchievementSpritesHolder = sprites;
    }

    // The snapshot layouts (inactive prefabs) that GameplayLayout, VehiclePopup and WeeklyRankingPopup instantiate.
    static GameObject QuestionSnapshotPrefab, VehicleSnapshotPrefab, WeeklyRankingSnapshotPrefab;

    // The vehicle shop that the map instantiates.
    static VehicleShopScreen ShopPrefab;

    static void BuildPopups()
    {
        // This LayoutManager goes to the popup manager and the menu scaler here, and BuildGameplay
        // finds it again.
        var layouts = Add<LayoutManager>(Make("LayoutManager"));

        var popupsObject = Make("Popups");
        var popups = Add<PopupManager>(popupsObject);
        popups.layouts = layouts;
        // The shared popup blackout is an Image object that starts inactive.
        popups.blackout = Make("Blackout", popupsObject);
        Add<Image>(popups.blackout);
        popups.blackout.SetActive(false);

        var achievement = MakePopup<AchievementPopup>("AchievementPopup", popupsObject);
        achievement.nameText = Add<Text>(Make("Name", achievement.gameObject));
        // A null id leaves the description's localized text unset.
        achievement.descriptionText = PopupLabel("Description", achievement.gameObject, null);
        achievement.image = Add<Image>(Make("Image", achievement.gameObject));
        achievement.rewardText = Add<Text>(Make("Reward", achievement.gameObject));

        var result = MakePopup<ChallengeResult>("ChallengeResult", popupsObject);
        result.caption = PopupLabel("Caption", result.gameObject, null);
        result.coinsText = Add<Text>(Make("Coins", result.gameObject));
        result.hintsText = Add<Text>(Make("Hints", result.gameObject));
        result.donutsText = Add<Text>(Make("Donuts", result.gameObject));
        result.livesText = Add<Text>(Make("Lives", result.gameObject));
        // The recording's thumbnails cycle once the result shows, after the recording has stopped.
        var thumbnails = Add<EveryplayThumbnailDisplay>(Make("Thumbnails", result.gameObject));
        // The thumbnail display draws through two images, an underlay and an overlay.
        thumbnails.Underlay = Add<Image>(Make("Underlay", thumbnails.gameObject));
        thumbnails.Overlay = Add<Image>(Make("Overlay", thumbnails.gameObject));

        var lives = MakePopup<LivesPopup>("LivesPopup", popupsObject);
        lives.reasonText = PopupLabel("Reason", lives.gameObject, null);

        var profile = MakePopup<ProfilePopup>("ProfilePopup", popupsObject);
        profile.levelText = Add<Text>(Make("Level", profile.gameObject));

        // Each entry maps a PopupType to its popup. The plain ones only show their fixed localized
        // string.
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
        // Every popup starts inactive once it is registered, so each stays hidden until the
        // manager shows it.
        foreach (var entry in popups.popups)
        {
            entry.popup.gameObject.SetActive(false);
        }

        var controller = Add<GameController>(Make("GameController"));
        // The controller's content is its own transform.
        controller.content = (RectTransform)controller.transform;

        var flyObject = Make("RandomFly");
        var fly = Add<RandomFly>(flyObject);
        fly.flier = Make("Flier", flyObject).transform;
        Add<Image>(fly.flier.gameObject).sprite = Blank("Map/flier");
        // Three waypoints placed by index: 0 at (0, 0), 1 at (300, 200), 2 at (600, 0), so the
        // path alternates up and down.
        fly.waypoints = Enumerable.Range(0, 3).Select(i => Make("Waypoint" + i, flyObject).transform).ToArray();
        for (int i = 0; i < fly.waypoints.Length; i++)
        {
            fly.waypoints[i].position = new Vector3(i * 300f, (i % 2) * 200f, 0f);
        }

        Add<SnapshotBooth.SnapshotBooth>(Make("SnapshotBooth"));

        var question = SnapshotLayout<QuestionSnapshot>("QuestionSnapshot");
        question.iconImage = Add<Image>(Make("Icon", question.gameObject));
        question.questionText = Add<Text>(Make("Question", question.gameObject));
        // Four answer texts, named Answer1 to Answer4.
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

        // The layouts are switched off only after all their fields are set. The static fields keep
        // them as the prefabs the gameplay, vehicle and ranking popups instantiate.
        foreach (var prefab in new[] { QuestionSnapshotPrefab, VehicleSnapshotPrefab, WeeklyRankingSnapshotPrefab })
        {
            prefab.SetActive(false);
        }

        var sound = Add<SoundManager>(Make("SoundManager"));
        // One Sound per SoundClip value, each with a clip of the same name. Every sound is an
        // effect except MapMusic. The nine values of SoundClip give nine sounds.
        sound.sounds = System.Enum.GetValues(typeof(SoundClip)).Cast<SoundClip>().Select(clip => new Sound
        {
            name = clip.ToString(),
            clip = new AudioClip { name = clip.ToString() },
            type = clip,
            effect = clip != SoundClip.MapMusic
        }).ToArray();

        var ui = Make("UIBehaviours");
        // Buttons play ItemPress when pressed.
        Add<AddSoundToButtons>(ui).pressSound = SoundClip.ItemPress;
        Add<FocusTracker>(ui);
        Add<QualityChanger>(ui);
        Add<EventSystem>(Make("EventSystem"));

        var cursor = Add<CursorSwitcher>(Make("CursorSwitcher"));
        cursor.DefaultCursor = Resources.Load<Texture2D>("Cursors/default");
        cursor.GrabCursor = Resources.Load<Texture2D>("Cursors/grab");
        cursor.PointerCursor = Resources.Load<Texture2D>("Cursors/pointer");
        // "Map" matches the tag BuildMap puts on the map object, and "Button" gets the pointer
        // cursor.
        cursor.GrabCursorTags = new[] { "Map" };
        cursor.PointerCursorTags = new[] { "Button" };

        var catcherObject = Make("ClickCatcher");
        var catcher = Add<ClickCatcher>(catcherObject);
        // A single bounding image, a child of the catcher.
        catcher.BoundingImages = new[] { Add<Image>(Make("Bounds", catcherObject)) };

        var menu = Make("MainMenu");
        var scaler = Add<MainMenuScaler>(menu);
        scaler.Layouts = layouts;
        // The top and bottom menu rects are what the scaler resizes, with the same LayoutManager
        // as the popups.
        scaler.ObjectsToScale = new[] { (RectTransform)Make("TopMenu", menu).transform, (RectTransform)Make("BottomMenu", menu).transform };

        var reporter = Make("Reporter");
        Add<Reporter>(reporter);
        Add<ReporterGUI>(reporter);

        Add<Rotate>(Make("Rotate"));

        var particles = Make("Particles");
        var order = Add<ParticleSystemOrder>(particles);
        // The particle system shares its object with its order component and a Renderer, at z
        // order 10.
        order.system = Add<ParticleSystem>(particles);
        Add<Renderer>(particles);
        order.zOrder = 10;

        var avatarObject = Make("MapExtraAvatar");
        var avatar = Add<MapExtraAvatar>(avatarObject);
        Add<Image>(avatarObject).sprite = Blank("Map/extra_avatar");
        avatar.ButtonComponent = Add<Button>(avatarObject);
        // The extra avatar gets the fixed id "extra_avatar", a button on its own object and the
        // Map/extra_avatar sprite.
        avatar.UserFbId = "extra_avatar";
    }

    static T MakePopup<T>(string name, GameObject parent) where T : Popup
    {
        // Every popup object carries an Image before its Popup component.
        var popup = Make(name, parent);
        Add<Image>(popup);
        return Add<T>(popup);
    }

    // A popup with no class of its own: it shows its localized text.
    static Popup PlainPopup(string name, GameObject parent, string stringId)
    {
        var popup = MakePopup<Popup>(name, parent);
        // The label is the plain popup's only content.
        PopupLabel("Text", popup.gameObject, stringId);
        return popup;
    }

    static LocalizedText PopupLabel(string name, GameObject parent, string stringId)
    {
        var label = Make(name, parent);
        // Each label pairs a Text with a LocalizedText on the same object, and the Text is added
        // first.
        Add<Text>(label);
        var localized = Add<LocalizedText>(label);
        // A null id leaves the text unset for the popup to fill.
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
        // Each snapshot layout is a scene root sized 1200 by 630.
        var layout = Make(name);
        ((RectTransform)layout.transform).sizeDelta = new Vector2(1200f, 630f);
        return Add<T>(layout);
    }

    static void BuildGameplay()
    {
        // Local helpers: ImageOf and TextOf add one component on a new child, LabelOf pairs a Text
        // with a LocalizedText, and Hidden zeroes a rect's scale.
        Image ImageOf(string name, GameObject parent) => Add<Image>(Make(name, parent));
        Text TextOf(string name, GameObject parent) => Add<Text>(Make(name, parent));
        LocalizedText LabelOf(string name, GameObject parent)
        {
            var label = Make(name, parent);
            Add<Text>(label);
            return Add<LocalizedText>(label);
        }
        RectTransform Hidden(RectTransform rect)
        {
            // Zero scale is the start state the layout's show tweens expect, e.g. DOScale to one
            // in ShowResultScreen.
            rect.localScale = Vector3.zero;
            return rect;
        }
        // Transparent black is the start colour of every blackout, which the layout then fades
        // toward its blackout alpha.
        var clear = new Color(0f, 0f, 0f, 0f);

        // The manager comes first: the components below register with it from their Awake.
        var gameplay = Make("Gameplay");
        var manager = Add<GameplayManager>(gameplay);
        // Finds the LayoutManager made in BuildPopups. The field is named layoutManger.
        manager.layoutManger = Object.FindObjectOfType<LayoutManager>();
        // Each power-up gets its own icon sprite.
        manager.powerupManager.HintIcon = Blank("Powerups/hint");
        manager.powerupManager.TimeIcon = Blank("Powerups/time");
        manager.powerupManager.SkipIcon = Blank("Powerups/skip");
        manager.powerupManager.RemoveIcon = Blank("Powerups/remove");

        var layoutObject = Make("GameplayLayout", gameplay);
        var layout = Add<GameplayLayout>(layoutObject);
        layout.correctTextColor = new Color(0.2f, 0.7f, 0.2f, 1f);
        layout.wrongTextColor = new Color(0.8f, 0.2f, 0.2f, 1f);
        layout.winTextColor = new Color(1f, 0.8f, 0f, 1f);
        layout.OverlayUIMaterial = new Material { name = "OverlayUI" };
        // The question snapshot prefab from BuildPopups, which must already have run.
        layout.SnapshotPrefab = QuestionSnapshotPrefab;

        layout.TopAreaParent = Make("Top", layoutObject).transform;
        layout.TopArea = (RectTransform)Make("TopArea", layout.TopAreaParent.gameObject).transform;
        layout.coinsCaption = Add<TextDuplicator>(Make("Coins", layout.TopArea.gameObject));
        // Each duplicator gets its one text.
        layout.coinsCaption.texts = new[] { TextOf("Text", layout.coinsCaption.gameObject) };
        layout.hintsCaption = Add<TextDuplicator>(Make("Hints", layout.TopArea.gameObject));
        layout.hintsCaption.texts = new[] { TextOf("Text", layout.hintsCaption.gameObject) };

        layout.QuestionImageRoot = Make("QuestionImageRoot", layoutObject);
        var questionObject = Make("Question", layout.QuestionImageRoot);
        layout.questionImage = Add<QuestionImageController>(questionObject);
        layout.questionImage.image = ImageOf("Image", questionObject);
        layout.questionImage.text = TextOf("Text", questionObject);
        // A single question image position, 0.
        layout.questionImagePositions = new[] { 0f };

        // Four answer buttons numbered 0 to 3. Each has a shadow, a button with its own Image, a
        // caption, check and cross images, and colours for the default, right, wrong and disabled
        // states.
        for (int i = 0; i < 4; i++)
        {
            var answerObject = Make("Answer" + i, layoutObject);
            var answer = Add<AnswerButton>(answerObject);
            answer.number = i;
            answer.shadow = ImageOf("Shadow", answerObject);
            var buttonObject = Make("Button", answerObject);
            answer.button = Add<Button>(buttonObject);
            answer.button.image = Add<Image>(buttonObject);
            answer.caption = TextOf("Caption", buttonObject);
            answer.check = ImageOf("Check", buttonObject);
            answer.cross = ImageOf("Cross", buttonObject);
            answer.defaultFontColor = new Color(0.1f, 0.1f, 0.1f, 1f);
            answer.defaultColor = new Color(1f, 1f, 1f, 1f);
            answer.rightColor = new Color(0.2f, 0.7f, 0.2f, 1f);
            answer.wrongColor = new Color(0.8f, 0.2f, 0.2f, 1f);
            answer.disabledColor = new Color(0.6f, 0.6f, 0.6f, 1f);
            answer.disabledTextColor = new Color(0.4f, 0.4f, 0.4f, 1f);
        }

        var barObject = Make("BottomBar", layoutObject);
        layout.bottomBar = Add<GameplayBottomBar>(barObject);
        // The bottom bar's Hint child is the button it hides.
        layout.bottomBar.ButtonToHide = Make("Hint", barObject);

        layout.progressBar = Make("ProgressBar", layoutObject);
        // The progress bar starts at zero scale, and HideResultScreen shrinks it back to zero.
        layout.progressBar.transform.localScale = Vector3.zero;
        layout.bhindImage = ImageOf("Fill", layout.progressBar);
        layout.progressBarText = TextOf("Text", layout.progressBar);

        // Result screen: the blackout holds the box, hidden until a result is shown.
        layout.resultBlackout = ImageOf("ResultBlackout", layoutObject);
        layout.resultBlackout.color = clear;
        var result = layout.resultBlackout.gameObject;
        layout.box = ImageOf("Box", result);
        Hidden(layout.box.rectTransform);
        var box = layout.box.gameObject;
        layout.check = ImageOf("Check", box);
        layout.cross = ImageOf("Cross", box);
        layout.alarm = ImageOf("Alarm", box);
        foreach (var symbol in new[] { layout.check, layout.cross, layout.alarm })
        {
            Hidden(symbol.rectTransform);
        }
        layout.resultCaption = LabelOf("Caption", box);
        // The caption is flattened on Y only, matching the DOScaleY(1) in ShowResultScreen. The
        // level-completed text below is flattened the same way.
        layout.resultCaption.TextComponent.rectTransform.localScale = new Vector3(1f, 0f, 1f);
        layout.levelCompletedText = LabelOf("LevelCompleted", box);
        layout.levelCompletedText.TextComponent.rectTransform.localScale = new Vector3(1f, 0f, 1f);
        layout.coinsRewardBlock = Make("CoinsReward", box);
        layout.hintsRewardBlock = Make("HintsReward", box);
        layout.donutsRewardBlock = Make("DonutsReward", box);
        layout.coinsRewardImage = ImageOf("Icon", layout.coinsRewardBlock);
        layout.coinsRewardText = TextOf("Count", layout.coinsRewardBlock);
        layout.hintsRewardImage = ImageOf("Icon", layout.hintsRewardBlock);
        layout.hintsRewardText = TextOf("Count", layout.hintsRewardBlock);
        layout.donutsRewardImage = ImageOf("Icon", layout.donutsRewardBlock);
        layout.donutsRewardText = TextOf("Count", layout.donutsRewardBlock);
        foreach (var image in new[] { layout.coinsRewardImage, layout.hintsRewardImage, layout.donutsRewardImage })
        {
            // Reward icons start at zero scale.
            Hidden(image.rectTransform);
        }
        foreach (var count in new[] { layout.coinsRewardText, layout.hintsRewardText, layout.donutsRewardText })
        {
            // Reward counts start flattened on Y only.
            count.rectTransform.localScale = new Vector3(1f, 0f, 1f);
        }
        // Continue and share start at zero scale until ShowResultScreen's button tweens grow them.
        layout.continueButton = Hidden((RectTransform)Make("Continue", box).transform);
        Add<Button>(layout.continueButton.gameObject);
        layout.shareButton = Hidden((RectTransform)Make("Share", box).transform);
        var share = layout.shareButton.gameObject;
        Add<Button>(share);
        // The share button holds all four icons and both captions; ShowResultScreen decides which
        // show.
        layout.iosShareIcon = ImageOf("IosIcon", share);
        layout.androidShareIcon = ImageOf("AndroidIcon", share);
        layout.facebookShareIcon = ImageOf("FacebookIcon", share);
        layout.askShareIcon = ImageOf("AskIcon", share);
        layout.shareCaption = TextOf("ShareCaption", share);
        layout.askCaption = TextOf("AskCaption", share);
        layout.ReportAuthorSection = Make("ReportAuthor", box);
        layout.AuthorWidget = Add<AuthorWidget>(Make("Author", layout.ReportAuthorSection));
        layout.AuthorWidget.authorName = TextOf("Name", layout.AuthorWidget.gameObject);
        Add<Button>(Make("Report", layout.ReportAuthorSection));
        // The whole result tree stays inactive until ShowResultScreen activates the blackout.
        result.SetActive(false);

        // Hint box and the power-up popup share the hint blackout.
        layout.hintBlackout = ImageOf("HintBlackout", layoutObject);
        layout.hintBlackout.color = clear;
        layout.hintBox = Hidden((RectTransform)Make("HintBox", layoutObject).transform);
        layout.hintText = TextOf("Text", layout.hintBox.gameObject);
        Add<Button>(Make("Close", layout.hintBox.gameObject));
        // The hint blackout stays inactive until ShowHint activates it.
        layout.hintBlackout.gameObject.SetActive(false);

        var popupObject = Make("PowerupPopup", layoutObject);
        var popup = Add<ConfirmationPopup>(popupObject);
        // The popup keeps a reference to the layout, and the layout gets one to the popup below.
        popup.layout = layout;
        popup.background = ImageOf("Background", popupObject);
        // The popup's background starts at zero scale, with its header, body, price, icon and
        // buttons inside it.
        Hidden(popup.background.rectTransform);
        var background = popup.background.gameObject;
        popup.header = LabelOf("Header", background);
        popup.body = LabelOf("Body", background);
        popup.coins = LabelOf("Price", background);
        popup.icon = ImageOf("Icon", background);
        popup.closeButton = Add<Button>(Make("Close", background));
        popup.confirmButton = Add<Button>(Make("Confirm", background));
        layout.popup = popup;

        // Tutorial: GameplayLayout.Awake hides it and puts the top area back.
        layout.tutorialBlackout = ImageOf("TutorialBlackout", layoutObject);
        layout.tutorialBlackout.color = clear;
        var tutorial = Make("Tutorial", layoutObject);
        layout.tutoriaRoot = Add<CanvasGroup>(tutorial);
        layout.PlaceTopAreaHereOnTutorial = (RectTransform)Make("TopAreaHolder", tutorial).transform;
        layout.tutorialInstructions = Add<CanvasGroup>(Make("Instructions", tutorial));
        // Two tutorial buttons, named Button4 and Button5.
        layout.tutorialButtons = Enumerable.Range(4, 2).Select(i => Add<CanvasGroup>(Make("Button" + i, tutorial))).ToArray();
        // Four indicators and five captions. For step 0, ShowTutorialStep's zero-based index turns
        // on Indicator1 and Caption1.
        layout.tutorialIndicators = Enumerable.Range(1, 4).Select(i => Add<Toggle>(Make("Indicator" + i, tutorial))).ToArray();
        layout.tutorialCaptions = Enumerable.Range(1, 5).Select(i => Make("Caption" + i, tutorial)).ToArray();
        Add<Button>(Make("Next", tutorial));

        var cloudsObject = Make("Clouds", gameplay);
        var clouds = Add<Clouds>(cloudsObject);
        clouds.cloudCanvas = Add<GraphicRaycaster>(cloudsObject);
        // With the raycaster disabled, the clouds' canvas catches no clicks.
        clouds.cloudCanvas.enabled = false;
        clouds.root = (RectTransform)Make("Root", cloudsObject).transform;
        for (int i = 0; i < 3; i++)
        {
            var cloud = ImageOf("Cloud" + i, clouds.root.gameObject);
            cloud.sprite = Blank("Clouds/cloud" + i);
            // Every cloud starts fully transparent.
            cloud.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    static void BuildVehicles()
    {
        var database = Add<VehicleDatabase>(Make("VehicleDatabase"));

        // The shop and row prefabs are active under an inactive holder, so their instances come out
        // active as from a prefab asset (the shop looks up each row's inner scroller among active
        // children, before Popup.Show activates it). The map makes a shop for each opening.
        var prefabs = Make("VehiclePrefabs");
        prefabs.SetActive(false);
        var shopObject = Make("VehicleShopScreen", prefabs);
        var shop = Add<VehicleShopScreen>(shopObject);
        ShopPrefab = shop;
        // The shop reads its vehicles from the database built above.
        shop.vehiclesData = database;
        shop.scroller = Add<ScrollRect>(Make("Scroller", shopObject));
        shop.list = Add<GridLayoutGroup>(Make("List", shop.scroller.gameObject));
        shop.group = Add<ToggleGroup>(shopObject);
        shop.categories = new System.Collections.Generic.List<VehicleCategory>();
        // Categories are shown with Cars first, then Aircraft.
        shop.categoryOrder = new[] { "Cars", "Aircraft" };

        var item = Make("VehicleItem");
        var vehicleItem = Add<VehicleItem>(item);
        vehicleItem.image = Add<Image>(item);
        vehicleItem.toggle = Add<Toggle>(item);
        vehicleItem.newBadge = Make("New", item);
        vehicleItem.lockIcon = Make("Lock", item);
        // The item prefab is a scene root, made inactive directly rather than through the holder.
        item.SetActive(false);

        var categoryObject = Make("VehicleCategory", prefabs);
        var category = Add<VehicleCategory>(categoryObject);
        var label = Make("Name", categoryObject);
        Add<Text>(label);
        category.nameLabel = Add<LocalizedText>(label);
        category.scroller = Add<ScrollRectEx>(Make("Items", categoryObject));
        // Each category instantiates its rows from this item prefab.
        category.itemPrefab = item;
        // The shop instantiates categories from this object under the inactive holder.
        shop.categoryPrefab = categoryObject;

        var vehicleObject = Make("VehiclePopup");
        var vehiclePopup = Add<VehiclePopup>(vehicleObject);
        var title = Make("Title", vehicleObject);
        Add<Text>(title);
        vehiclePopup.titleLabel = Add<LocalizedText>(title);
        vehiclePopup.smallRoot = (RectTransform)Make("Small", vehicleObject).transform;
        vehiclePopup.bigRoot = (RectTransform)Make("Big", vehicleObject).transform;
        vehiclePopup.smallCaption = Add<Text>(Make("Caption", vehiclePopup.smallRoot.gameObject));
        var smallText = Make("Text", vehiclePopup.smallRoot.gameObject);
        Add<Text>(smallText);
        vehiclePopup.smallText = Add<LocalizedText>(smallText);
        vehiclePopup.smallImage = Add<Image>(Make("Image", vehiclePopup.smallRoot.gameObject));
        vehiclePopup.bigCaption = Add<Text>(Make("Caption", vehiclePopup.bigRoot.gameObject));
        vehiclePopup.bigText = Add<Text>(Make("Text", vehiclePopup.bigRoot.gameObject));
        vehiclePopup.bigImage = Add<Image>(Make("Image", vehiclePopup.bigRoot.gameObject));
        vehiclePopup.shareIconIos = Add<Image>(Make("ShareIos", vehicleObject));
        vehiclePopup.shareIconAndroid = Add<Image>(Make("ShareAndroid", vehicleObject));
        vehiclePopup.shareIconWeb = Add<Image>(Make("ShareWeb", vehicleObject));
        vehiclePopup.shareButton = (RectTransform)Make("Share", vehicleObject).transform;
        vehiclePopup.RenderVehicleMaterial = new Material();
        // The vehicle popup renders with a new material and the vehicle snapshot prefab from
        // BuildPopups.
        vehiclePopup.SnapshotPrefab = VehicleSnapshotPrefab;
        vehiclePopup.BalloonShadow = Add<Image>(Make("BalloonShadow", vehicleObject));
        vehiclePopup.SpaceshipShadow = Add<Image>(Make("SpaceshipShadow", vehicleObject));
        vehiclePopup.BalloonShadow.gameObject.SetActive(false);
        // Both shadows start hidden.
        vehiclePopup.SpaceshipShadow.gameObject.SetActive(false);
        // The vehicle popup starts inactive.
        vehicleObject.SetActive(false);

        var weeklyObject = Make("WeeklyRankingPopup");
        var weekly = Add<WeeklyRankingPopup>(weeklyObject);
        weekly.TrophyImage = Add<Image>(Make("Trophy", weeklyObject));
        weekly.TrophyDesc = Add<Text>(Make("Description", weeklyObject));
        weekly.RewardSign = Add<Text>(Make("Reward", weeklyObject));
        weekly.Trophy1 = Blank("Trophies/trophy1");
        weekly.Trophy2 = Blank("Trophies/trophy2");
        weekly.Trophy3 = Blank("Trophies/trophy3");
        // One sprite and one text per place, from first to third.
        weekly.TrophyText1 = "First place this week!";
        weekly.TrophyText2 = "Second place this week!";
        weekly.TrophyText3 = "Third place this week!";
        weekly.SnapshotPrefab = WeeklyRankingSnapshotPrefab;
        weekly.ShareRenderingMaterial = new Material();
        weekly.shareIconIos = Add<Image>(Make("ShareIos", weeklyObject));
        weekly.shareIconAndroid = Add<Image>(Make("ShareAndroid", weeklyObject));
        weekly.shareIconWeb = Add<Image>(Make("ShareWeb", weeklyObject));
        // The weekly ranking popup starts inactive.
        weeklyObject.SetActive(false);
    }

    static void BuildChallenges()
    {
        var root = Make("Challenges");
        var controller = Add<ChallengeController>(root);
        // Controller, manager, master and list share one root object.
        controller.Manager = Add<ChallengeManager>(root);
        Add<ChallengeMaster>(root);
        controller.Challenges = Add<ChallengesList>(root);
        controller.Challenges.ChallengePresets = JsonConvert.DeserializeObject<List<ChallengePreset>>(Resources.Load<TextAsset>("ChallengePresets").text);
        foreach (var preset in controller.Challenges.ChallengePresets)
        {
            // All three pictures of a preset use one sprite, Missiles/ followed by the preset id.
            preset.Picture = preset.Picture2 = preset.Picture3 = Blank("Missiles/" + preset.Id);
        }
        // Finds the PopupManager made in BuildPopups.
        controller.Popups = Object.FindObjectOfType<PopupManager>();
        // The marker prefab and the timer are both built inactive.
        controller.MarkerPrefab = BuildChallengeMarker(root);
        controller.Timer = BuildChallengeTimer(root);

        controller.NewChallengePopup = Make("NewChallengePopup", root);
        controller.NewChallengeText = ChallengeLabel("Description", controller.NewChallengePopup);
        Add<Button>(Make("Accept", controller.NewChallengePopup));
        Add<Button>(Make("Avoid", controller.NewChallengePopup));
        // The new-challenge popup and the notice start hidden.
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
        // The status duplicator writes to the single StatusText.
        marker.Status = Add<TextDuplicator>(status);
        marker.Status.texts = new[] { marker.StatusText };
        // The marker has a normal and an ending colour pair for its status background and text.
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
        // The timer has a normal and an ending colour pair for its back and progress images.
        timer.NormalBackColor = new Color32(40, 40, 40, 200);
        timer.NormalProgressColor = new Color32(80, 200, 80, 255);
        timer.EndingBackColor = new Color32(90, 0, 0, 200);
        timer.EndingProgressColor = new Color32(230, 40, 40, 255);
        go.SetActive(false);
        return timer;
    }

    static void BuildMap()
    {
        var camera = Add<Camera>(Make("Main Camera"));
        // The camera carries the MainCamera tag.
        camera.tag = "MainCamera";
        camera.orthographicSize = 5f;

        var mapObject = Make("Map");
        // The "Map" tag gives this object the grab cursor through CursorSwitcher.
        mapObject.tag = "Map";
        var adapter = Add<MapAdapter>(mapObject);
        Add<GraphicRaycaster>(mapObject);
        var screen = Make("Screen", mapObject);

        var content = Make("Content", mapObject);
        var map = Add<MapLogic>(content);
        map.shopPrefab = ShopPrefab;
        // Hands the challenge controller this map, which is why BuildChallenges runs first.
        Object.FindObjectOfType<ChallengeController>().Map = map;
        // 167 cells in a zigzag: even cells at x -1.5 and odd cells at 1.5, rising 1.2 per cell.
        // Cell 0 is at (-1.5, 0), cell 1 at (1.5, 1.2) and cell 2 at (-1.5, 2.4).
        map.cells = new Cell[167];
        for (int i = 0; i < map.cells.Length; i++)
        {
            map.cells[i] = Add<Cell>(Make("Cell" + i, content));
            map.cells[i].transform.position = new Vector3(i % 2 == 0 ? -1.5f : 1.5f, i * 1.2f, 0f);
        }
        map.objectsRoot = Make("Objects", content).transform;
        map.playerCar = MapCar("PlayerCar", map.objectsRoot.gameObject);
        var locations = Add<MapLocationManager>(Make("MapLocationManager", mapObject));
        locations.map = map;
        // Four friend cars share the objects root with the player car and start hidden.
        locations.friendCars = new CarLogic[4];
        for (int i = 0; i < locations.friendCars.Length; i++)
        {
            locations.friendCars[i] = MapCar("FriendCar" + i, map.objectsRoot.gameObject);
            locations.friendCars[i].gameObject.SetActive(false);
        }
        var scroller = Add<MapScroller>(mapObject);
        // The scroller moves the map content that holds the cells.
        scroller.content = (RectTransform)content.transform;

        map.scaler = Add<MapScaler>(Make("Bars", mapObject));
        map.scaler.currentTopBar = Make("TopBar", map.scaler.gameObject);
        Add<Image>(map.scaler.currentTopBar);
        map.scaler.currentBottomBar = Make("BottomBar", map.scaler.gameObject);
        Add<Image>(map.scaler.currentBottomBar);
        Add<Button>(Make("Shop", map.scaler.currentBottomBar));
        map.shopNewItemsBadge = Make("ShopBadge", map.scaler.currentBottomBar);
        Add<Image>(map.shopNewItemsBadge);
        map.shopNewItemsText = Add<Text>(Make("Count", map.shopNewItemsBadge));
        // The shop badge and its count start hidden.
        map.shopNewItemsBadge.SetActive(false);

        adapter.adController = Add<AdController>(Make("Ads", mapObject));
        adapter.buttons = new Button[2];
        adapter.buttons[0] = Add<Button>(Make("AdminMoveToEnd", mapObject));
        adapter.buttons[1] = Add<Button>(Make("AdminSnow", mapObject));
        // Both admin buttons start hidden.
        foreach (var button in adapter.buttons)
        {
            button.gameObject.SetActive(false);
        }

        var everyplay = Make("Everyplay", mapObject);
        Add<EveryplayController>(everyplay);
        Add<EveryplayThumbnails>(everyplay);

        var citizens = Make("Citizens", content);
        var controller = Add<CitizenController>(citizens);
        // Citizens are placed relative to the Screen rect.
        controller.ScreenObject = (RectTransform)screen.transform;
        var pool = Add<CitizenPool>(citizens);
        // Six citizen prefabs; the even-numbered ones use two-frame animation.
        for (int i = 0; i < 6; i++)
        {
            pool.Prefabs.Add(CitizenPrefab("Citizen" + i, i % 2 == 0));
        }
        MapWaypoints(content);
    }

    static CarLogic MapCar(string name, GameObject parent)
    {
        var go = Make(name, parent);
        var car = Add<CarLogic>(go);
        car.CarImage = Add<Image>(Make("Car", go));
        car.FlyImage = Add<Image>(Make("Fly", go));
        // The fly image sits one unit above the car.
        car.FlyImage.transform.localPosition = new Vector3(0f, 1f, 0f);
        // The collider is a child of the car image at anchored position (0.2, 0.1). It has a
        // MeshCollider and a CarCollideCitizen with NegativeScale set.
        var collider = Make("Collider", car.CarImage.gameObject);
        ((RectTransform)collider.transform).anchoredPosition = new Vector2(0.2f, 0.1f);
        Add<MeshCollider>(collider);
        car.CarCollider = Add<CarCollideCitizen>(collider);
        car.CarCollider.NegativeScale = true;
        return car;
    }

    static Citizen CitizenPrefab(string name, bool twoFrames)
    {
        var go = Make(name);
        Add<Image>(go);
        Add<Animator>(go);
        Add<BoxCollider>(go);
        var citizen = Add<Citizen>(go);
        citizen.TwoFrameAnimation = twoFrames;
        // One sprite per animation state, loaded from Citizens/ followed by the prefab name and
        // the state name.
        foreach (Citizen.AnimationState state in System.Enum.GetValues(typeof(Citizen.AnimationState)))
        {
            citizen.CitizenAnimationMap.Add(new Citizen.AnimationMapState { State = state, StateSprite = Blank("Citizens/" + name + state) });
        }
        // Citizen prefabs stay inactive.
        go.SetActive(false);
        return citizen;
    }

    /// <summary>
    /// Two sidewalks along the road, crossing it every fourth step; their ends are spawn points.
    /// </summary>
    static void MapWaypoints(GameObject content)
    {
        var root = Make("Waypoints", content);
        var left = new List<CitizenWaypoint>();
        var right = new List<CitizenWaypoint>();
        // Twelve waypoints per side, at x -3 and 3, from y -4 up to y 18 in steps of 2.
        for (int i = 0; i < 12; i++)
        {
            // Only the first and last waypoints (i 0 and 11) can spawn citizens.
            left.Add(Waypoint("Left" + i, root, -3f, i * 2f - 4f, i == 0 || i == 11));
            right.Add(Waypoint("Right" + i, root, 3f, i * 2f - 4f, i == 0 || i == 11));
            if (i > 0)
            {
                // Left links point upward and right links point downward, so each side is walked
                // one way.
                left[i - 1].ConnectedWaypoints.Add(left[i]);
                right[i].ConnectedWaypoints.Add(right[i - 1]);
            }
            // Crossings at i 2, 6 and 10 run from left to right only. Example: a citizen from
            // Left0 goes up to Left2, crosses to Right2 and comes down to Right0, another spawn
            // point.
            if (i % 4 == 2)
            {
                left[i].ConnectedWaypoints.Add(right[i]);
            }
        }
    }

    static CitizenWaypoint Waypoint(string name, GameObject parent, float x, float y, bool canSpawn)
    {
        var waypoint = Add<CitizenWaypoint>(Make(name, parent));
        // Positions are in world space, and the spawn flag comes straight from the caller.
        waypoint.transform.position = new Vector3(x, y, 0f);
        waypoint.CanSpawn = canSpawn;
        return waypoint;
    }
}
