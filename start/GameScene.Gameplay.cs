using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScene
{
    static void BuildGameplay()
    {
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
            rect.localScale = Vector3.zero;
            return rect;
        }
        var clear = new Color(0f, 0f, 0f, 0f);

        // The manager comes first: the components below register with it from their Awake.
        var gameplay = Make("Gameplay");
        var manager = Add<GameplayManager>(gameplay);
        manager.layoutManger = Object.FindObjectOfType<LayoutManager>();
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

        layout.TopAreaParent = Make("Top", layoutObject).transform;
        layout.TopArea = (RectTransform)Make("TopArea", layout.TopAreaParent.gameObject).transform;
        layout.coinsCaption = Add<TextDuplicator>(Make("Coins", layout.TopArea.gameObject));
        layout.coinsCaption.texts = new[] { TextOf("Text", layout.coinsCaption.gameObject) };
        layout.hintsCaption = Add<TextDuplicator>(Make("Hints", layout.TopArea.gameObject));
        layout.hintsCaption.texts = new[] { TextOf("Text", layout.hintsCaption.gameObject) };

        layout.QuestionImageRoot = Make("QuestionImageRoot", layoutObject);
        var questionObject = Make("Question", layout.QuestionImageRoot);
        layout.questionImage = Add<QuestionImageController>(questionObject);
        layout.questionImage.image = ImageOf("Image", questionObject);
        layout.questionImage.text = TextOf("Text", questionObject);
        layout.questionImagePositions = new[] { 0f };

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
        layout.bottomBar.ButtonToHide = Make("Hint", barObject);

        layout.progressBar = Make("ProgressBar", layoutObject);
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
            Hidden(image.rectTransform);
        }
        foreach (var count in new[] { layout.coinsRewardText, layout.hintsRewardText, layout.donutsRewardText })
        {
            count.rectTransform.localScale = new Vector3(1f, 0f, 1f);
        }
        layout.continueButton = Hidden((RectTransform)Make("Continue", box).transform);
        Add<Button>(layout.continueButton.gameObject);
        layout.shareButton = Hidden((RectTransform)Make("Share", box).transform);
        var share = layout.shareButton.gameObject;
        Add<Button>(share);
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
        result.SetActive(false);

        // Hint box and the power-up popup share the hint blackout.
        layout.hintBlackout = ImageOf("HintBlackout", layoutObject);
        layout.hintBlackout.color = clear;
        layout.hintBox = Hidden((RectTransform)Make("HintBox", layoutObject).transform);
        layout.hintText = TextOf("Text", layout.hintBox.gameObject);
        Add<Button>(Make("Close", layout.hintBox.gameObject));
        layout.hintBlackout.gameObject.SetActive(false);

        var popupObject = Make("PowerupPopup", layoutObject);
        var popup = Add<ConfirmationPopup>(popupObject);
        popup.layout = layout;
        popup.background = ImageOf("Background", popupObject);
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
        layout.tutorialButtons = Enumerable.Range(4, 2).Select(i => Add<CanvasGroup>(Make("Button" + i, tutorial))).ToArray();
        layout.tutorialIndicators = Enumerable.Range(1, 4).Select(i => Add<Toggle>(Make("Indicator" + i, tutorial))).ToArray();
        layout.tutorialCaptions = Enumerable.Range(1, 5).Select(i => Make("Caption" + i, tutorial)).ToArray();
        Add<Button>(Make("Next", tutorial));

        var cloudsObject = Make("Clouds", gameplay);
        var clouds = Add<Clouds>(cloudsObject);
        clouds.cloudCanvas = Add<GraphicRaycaster>(cloudsObject);
        clouds.cloudCanvas.enabled = false;
        clouds.root = (RectTransform)Make("Root", cloudsObject).transform;
        for (int i = 0; i < 3; i++)
        {
            var cloud = ImageOf("Cloud" + i, clouds.root.gameObject);
            cloud.sprite = Blank("Clouds/cloud" + i);
            cloud.color = new Color(1f, 1f, 1f, 0f);
        }
    }
}
