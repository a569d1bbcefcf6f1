using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

public partial class GameplayLayout : MonoBehaviour {		
	public Image tutorialBlackout;				//Blackout on tutorial
	public Image resultBlackout;				//Blackout on result
	public Image hintBlackout;					//Blackout on using hint
	public Image box;							//Result box
	public Image check;							//Check icon
	public Image cross;							//Cross icon
	public Image alarm;							//Alarm icon
	public RectTransform continueButton;		//"Continue" button on result screen
	public RectTransform shareButton;			//"Share" button on result screen
    protected PuzzleResult result;              //Result type
    public Localization.LocalizedText resultCaption;            //Result type caption text
	public AuthorWidget AuthorWidget;			//Report author widget
	public GameObject ReportAuthorSection;		//Report author section to activate/deactivate
	public Color correctTextColor;				//Text color on "correct" result
	public Color wrongTextColor;				//Text color on "wrong" result
	public Color winTextColor;					//Text color on "win" result
	public QuestionImageController questionImage;	//Question image or animation owner
	public GameplayBottomBar bottomBar;			//Bottom bar with buttons
	public Image iosShareIcon;					//Share icon on iOS
	public Image androidShareIcon;				//Share icon on Android
	public Image facebookShareIcon;				//Share icon on Facebook
	public Image askShareIcon;					//Ask icon on all platforms
	public Text shareCaption;					//Share button caption
	public Text askCaption;						//Ask button caption
	public RectTransform hintBox;				//Hint notification box
	public Text hintText;						//Hint notification text
	public float[] questionImagePositions;		//Positions of question image if it does not have animation
	public ConfirmationPopup popup;				//Popup when using skip or double
	public bool isShowingHint;					//Flag if using hint (for ignoring input)
	public bool isShowingPopup;					//Flag if showing skip or double (for ignoring input)
	//Rewards
	public TextDuplicator hintsCaption;			//Hints caption on result screen
	public TextDuplicator coinsCaption;		//Coins caption on result screen
	public Image coinsRewardImage;				//Coins reward icon on result screen
	public Image hintsRewardImage;				//Hints reward icon on result screen
	public Image donutsRewardImage;				//Donuts reward icon on result screen
	public Text coinsRewardText;				//Coins reward count text on result screen
	public Text hintsRewardText;				//Hints reward count text on result screen
	public Text donutsRewardText;				//Donuts reward count text on result screen
	public Localization.LocalizedText levelCompletedText;		//Epsiode complete text
	public GameObject coinsRewardBlock;			//Coins reward block group on result screen
	public GameObject hintsRewardBlock;			//Hints reward block group on result screen
	public GameObject donutsRewardBlock;			//Donuts reward block group on result screen
	//Others
	protected bool wasContinueClicked;			//For ignoring continue button click spam
	protected bool wasShareClicked;				//For ignoring share button click spam
    //Tutorial
    public CanvasGroup tutoriaRoot;             //Tutoria root object
    public CanvasGroup tutorialInstructions;    //Instructions caption on tutorial points 1-3
    public CanvasGroup[] tutorialButtons;       //Buttons on tutorial points 4,5
    public Toggle[] tutorialIndicators;         //Bullet point dots showing tutorial step
    public GameObject[] tutorialCaptions;       //5 captions for all tutorial steps
	protected int tutorialStep;					//Current step of the tutorial

    //Legacy level progress bar
	public GameObject progressBar;
	public Image bhindImage;
	public Text progressBarText;

    // We cannot just assign new materials to all Mask Children, because we have random other Masks 
    // which will be damaged by this. So now we just assign it to Intended Type (by screen)
    public Material OverlayUIMaterial;
    public GameObject QuestionImageRoot;

    private Graphic[] imagesToOverlay;

    //Encapsulating the remains of the old canvas scaling (jeez fucking shit) :
    public RectTransform TopArea;
    public RectTransform PlaceTopAreaHereOnTutorial;
    public Transform TopAreaParent;

    public GameObject SnapshotPrefab;

	public float blackoutFadePercentage = 0.65f;
	public float blackoutFadeTime = 0.75f;
	public float boxScaleTime = 0.35f;
	public float symbolScaleTime = 0.35f;
	public float buttonScaleTime = 0.4f;
	public float captionScaleTime = 0.3f;
	public float popupShowTime = 0.45f;
	public float answerScaleTime = 0.25f;
	public float popupScale = 1f;

    protected void PlaySound()
	{
		// IntermediateCorrect plays the correct sound. TimeUp counts as incorrect.
		if (result == GameplayLayout.PuzzleResult.Correct || result == GameplayLayout.PuzzleResult.IntermediateCorrect)
		{
			SoundManager.PlaySound(SoundClip.CorrectAnswer);
		}
		else
		{
			SoundManager.PlaySound(SoundClip.IncorrectAnswer);
		}
	}

	protected void DisableBlackout()
	{
		DisableTutorialBlackout();
		DisableResultBlackout();
		DisableHintBlackout();
	}

	//Disable tutorial blackout panel
	protected void DisableTutorialBlackout()
	{
        tutorialBlackout.gameObject.SetActive(false);
	}

	//Disable result blackout panel
	protected void DisableResultBlackout()
	{
		resultBlackout.gameObject.SetActive(false);
	    // Graphics are fetched again on every call so that children added after the last question
	    // also get their material reset. OverlayUIMaterial is assigned only to this root, so other
	    // masks keep their materials.
	    imagesToOverlay = QuestionImageRoot.GetComponentsInChildren<Graphic>();

		foreach (var image in imagesToOverlay)
		{
            image.material = image.defaultMaterial;
		}
		
	}

	//Disable hint blackout panel
	protected void DisableHintBlackout()
	{
		hintBlackout.gameObject.SetActive(false);
	}
	
	void Awake () 
	{
        // Registers with the manager before any Start call, so the manager can drive this layout
        // from the first frame.
        GameplayManager.instance.gameplayLayout = this;

        // Starts hidden regardless of scene state. This needs TopArea and TopAreaParent to be
        // assigned, because it reparents them.
        DisableTutorial();
	}

	//When pressed "Continue", we change PuzzleResult to end the puzzle
	public void OnContinuePressed()
	{
		// Set before hiding, so a second press during the hide animation is ignored. It is never
		// reset in this class.
		if (wasContinueClicked == false)
		{
			wasContinueClicked = true;
			HideResultScreen();
			GameplayManager.instance.OnContinueButtonPressed(result);
		}
	}
	
	public void OnSharePressed()
	{
		// Set on the first press and cleared by ShowResultScreen, so each result is shared once.
		if (wasShareClicked == false)
		{
			wasShareClicked = true;
            // The cast to QuestionSnapshot also returns null when the ISnapshotable component is
            // some other type. The static fields below are written for that type.
            var SnapshotComponent = SnapshotPrefab.GetComponent<SnapshotBooth.ISnapshotable>() as QuestionSnapshot;
            if (SnapshotComponent == null) {
                Debug.LogError("Error sharing question. SnapshotPrefab must have a component implementing SnapshotBooth.ISnapshotable");
                return;
            }

            int index = GameplayManager.instance.currentQuestion;
            Question currentQuestion = GameplayManager.instance.questionManager.GetQuestion(index);
            // Only one of Icon or Text is set per type. The static left over from an earlier share
            // of the other type stays in place.
            if (currentQuestion.type == Question.QuestionType.ImageQuestion)
            {
                QuestionSnapshot.Icon = currentQuestion.GetSprite();
            }
            else if(currentQuestion.type == Question.QuestionType.TextQuestion)
            {
                QuestionSnapshot.Text = currentQuestion.questionText;
            }

            QuestionSnapshot.Type = currentQuestion.type;
            // Assumes at least four answer buttons. An index below four out of range throws before
            // anything is instantiated.
            QuestionSnapshot.Answer1 = GameplayManager.instance.answerButtons[0].caption.text;
            QuestionSnapshot.Answer2 = GameplayManager.instance.answerButtons[1].caption.text;
            QuestionSnapshot.Answer3 = GameplayManager.instance.answerButtons[2].caption.text;
            QuestionSnapshot.Answer4 = GameplayManager.instance.answerButtons[3].caption.text;

            var snapshotLayout = Instantiate(SnapshotPrefab);

            var photographer = FindObjectOfType<SnapshotBooth.SnapshotBooth>();

            // The copy is destroyed inside the callback, after the booth has captured it. Which
            // message is shared depends on which caption is enabled. If neither is enabled,
            // nothing is shared, but the copy is still destroyed.
            photographer.SnapshotIt(snapshotLayout.GetComponent<SnapshotBooth.ISnapshotable>(), snapshot => {
                Destroy(snapshotLayout);

                if (shareCaption.enabled)
                {
                    FacebookController.ShareMedia("Share Puzzle Solved", "I just solved this puzzle in Springfield Mania #springfieldmania", snapshot);
                    new RenreVia.AnswerShared().FireEvent();
                }
                else if (askCaption.enabled)
                {
                    FacebookController.ShareMedia("Help Needed", "Does anyone know who is this character from Springfield Mania? #springfieldmania", snapshot);
                    new RenreVia.FriendHelpAsked().FireEvent();
                }

            });
        }
	}
	
	//Go back to gameplay by pressing X button
	public void OnHintClosePressed () 
	{
		HideHint();
	}
	
	public void OnCoinsButtonPressed()
	{
		PopupManager popup = UnityEngine.Object.FindObjectOfType<PopupManager>();
		popup.PopupDisplay((int)PopupType.CoinShop);
	}
	
	public void OnHintsButtonPressed()
	{
		PopupManager popup = UnityEngine.Object.FindObjectOfType<PopupManager>();
		popup.PopupDisplay((int)PopupType.HintShop);
	}

	//Show skip or double question popup
	public void ShowPopup (PowerupType type) 
	{
		isShowingPopup = true;
		hintBlackout.gameObject.SetActive(true);
		// The blackout is activated before its fade, because tweens on an inactive object still
		// run but are not visible.
		hintBlackout.DOColor(new Color(0, 0, 0, blackoutFadePercentage), blackoutFadeTime);
		popup.ShowWithType(type, popupScale, blackoutFadeTime);
	}

	//Hide skip or double question popup
	public void HidePopup () 
	{
		// Guards against a second hide restarting the fade or hiding a popup that is not shown.
		if (isShowingPopup == false)
		{
			return;
		}
		isShowingPopup = false;
		popup.Hide(0);
		// The delay lets the popup's hide animation play before the blackout clears.
		// DisableHintBlackout then deactivates the panel only once it is transparent.
		hintBlackout.DOColor(new Color(0, 0, 0, 0), blackoutFadeTime).OnComplete(DisableHintBlackout).SetDelay(popupShowTime);
	}
	
	//We use confirm button on popup
	public void OnPopupConfirmPressed (ConfirmationPopup popup) 
	{
		GameplayManager.instance.OnPowerPopupPressed(popup.type, true);
	}

	//We use cancel button on popup
	public void OnPopupCancelPressed (ConfirmationPopup popup) 
	{
		GameplayManager.instance.OnPowerPopupPressed(popup.type, false);
	}
	
	//Show rewards on result screen
	public void ShowRewards (int levelNumber, int coinsCount, int hintsCount, int donutsCount, float delay = 0) 
	{
		// With no hints, only coins and the level caption animate. The CollectCoins sound plays
		// only in the branch with hints, while LevelComplete plays in both.
		if (hintsCount == 0)
		{
			//Coins only
			//Coins scale and count
			coinsRewardImage.rectTransform.DOScale(Vector3.one, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay);
			coinsRewardText.text = (0).ToString();
			// Runs 1s from 0 to coinsCount and starts after icon and caption scale. With
			// answerScaleTime 0.25 and delay 0 it starts at 0.4375s, after the caption scale-in
			// that begins at 0.1875s has ended. The (int) cast truncates, so the shown count only
			// reaches coinsCount on the tween's final value.
			DOTween.To(x => coinsRewardText.text = ((int)x).ToString(), 0, coinsCount, 1).SetEase(Ease.InCubic).SetDelay(delay + answerScaleTime * 1.75f);
			coinsRewardText.rectTransform.DOScaleY(1, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 0.75f);
		//Level completed
			levelCompletedText.ReplaceAndLocalize("level_x_completed", (levelNumber + 1).ToString());
			levelCompletedText.TextComponent.rectTransform.DOScaleY(1, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 0.75f).OnStart(() => {
				SoundManager.PlaySound(SoundClip.LevelComplete);
			});
		}
		else
		{
			//Coins icon
			coinsRewardImage.rectTransform.DOScale(Vector3.one, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay);
			coinsRewardText.text = (0).ToString();
			//Coins scale and count
			DOTween.To(x => coinsRewardText.text = ((int)x).ToString(), 0, coinsCount, 1).SetEase(Ease.InCubic).SetDelay(delay + answerScaleTime * 1.75f).OnStart(() =>
			{
				SoundManager.PlaySound(SoundClip.CollectCoins);
			});
			coinsRewardText.rectTransform.DOScaleY(1, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 0.75f);
			//Level completed
			levelCompletedText.ReplaceAndLocalize("level_x_completed", (levelNumber + 1).ToString());
			levelCompletedText.TextComponent.rectTransform.DOScaleY(1, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 0.75f).OnStart(() => {
				SoundManager.PlaySound(SoundClip.LevelComplete);
			});
			//Hints icon
			hintsRewardImage.rectTransform.DOScale(Vector3.one, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 0.5f);
			hintsRewardText.text = (0).ToString();
			//Hints scale and count
			DOTween.To(x => hintsRewardText.text = ((int)x).ToString(), 0, hintsCount, 0.5f).SetEase(Ease.InCubic).SetDelay(delay + answerScaleTime * 2.25f);
			hintsRewardText.rectTransform.DOScaleY(1, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 1.25f);
			
			
		}
		
		//Donuts
		if (donutsCount > 0)
		{
			//Donuts icon
			donutsRewardImage.rectTransform.DOScale(Vector3.one, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 1f);
			donutsRewardText.text = (0).ToString();
			//Donuts scale and count
			DOTween.To(x => donutsRewardText.text = ((int)x).ToString(), 0, donutsCount, 1).SetEase(Ease.InCubic).SetDelay(delay + answerScaleTime * 2.75f);
			donutsRewardText.rectTransform.DOScaleY(1, answerScaleTime).SetEase(Ease.OutBack).SetDelay(delay + answerScaleTime * 1.75f);		
		}
		//Hiding hint group if empty
		if (hintsCount == 0)
		{
			hintsRewardBlock.SetActive(false);
		}
		else
		{
			hintsRewardBlock.SetActive(true);
		}
		//Hiding donut group if empty
		if (donutsCount > 0)
		{
			donutsRewardBlock.SetActive(true);
		}
		else
		{
			donutsRewardBlock.SetActive(false);
		}
	}

	//Hide rewards on result screen
	public void HideRewards (float delay = 0) 
	{

		//Donuts icon
		donutsRewardImage.rectTransform.DOScale(Vector3.zero, answerScaleTime).SetEase(Ease.InBack).SetDelay(delay);
		donutsRewardText.rectTransform.DOScaleY(0, answerScaleTime).SetEase(Ease.InBack).SetDelay(delay);
		//Coins icon
		coinsRewardImage.rectTransform.DOScale(Vector3.zero, answerScaleTime).SetEase(Ease.InBack).SetDelay(delay);
		coinsRewardText.rectTransform.DOScaleY(0, answerScaleTime).SetEase(Ease.InBack).SetDelay(delay);
		//Hints icon
		hintsRewardImage.rectTransform.DOScale(Vector3.zero, answerScaleTime).SetEase(Ease.InBack).SetDelay(delay);
		hintsRewardText.rectTransform.DOScaleY(0, answerScaleTime).SetEase(Ease.InBack).SetDelay(delay);
	}

	//Show initial fullscreen tutorial popup
	public void ShowTutorial () 
	{
		tutoriaRoot.gameObject.SetActive(true);
        tutorialStep = 0;
        tutorialBlackout.gameObject.SetActive(true);
        //Blackout
        tutorialBlackout.DOFade(blackoutFadePercentage, answerScaleTime);

        // The top area is moved under the tutorial holder so it draws above the tutorial blackout.
        // DisableTutorial puts it back.
        TopArea.SetParent(PlaceTopAreaHereOnTutorial);

        //Fade in
        tutoriaRoot.DOFade(1, answerScaleTime).SetDelay(answerScaleTime);
		//Show first tutorial step
		ShowTutorialStep(tutorialStep, answerScaleTime * 2);
		//Add button sounds
		FindObjectOfType<AddSoundToButtons>().AddSoundToAllButtons(tutoriaRoot.gameObject);
		bottomBar.ShowTutorial();
	}

	//Hide initial fullscreen tutorial popup
	public void HideTutorial () 
	{
		tutoriaRoot.DOFade(0, answerScaleTime);
        
		//Convert indicators back to on
		foreach (var indicator in tutorialIndicators) {
			indicator.isOn = true;
		}
		
		//Hide all tutorial buttons
		foreach (var button in tutorialButtons) {
			button.DOFade(0, answerScaleTime);
		}
        // The tutorial is disabled only after the blackout fades out, and that fade starts once
        // the root and buttons have faded.
        tutorialBlackout.DOFade(0, blackoutFadeTime).SetDelay(answerScaleTime).OnComplete(DisableTutorial);

        

        bottomBar.FinishTutorial();
	}
	
	//Disable initial fullscreen tutorial popup
	protected void DisableTutorial () 
	{
        DisableTutorialBlackout();

        // Alpha is reset so that the next ShowTutorial fades in from zero.
        tutoriaRoot.alpha = 0;
        tutoriaRoot.gameObject.SetActive(false);

        //Convert indicators back to on
        foreach (var indicator in tutorialIndicators)
        {
            indicator.isOn = true;
        }

        //Hide all tutorial captions
        foreach (var caption in tutorialCaptions)
        {
            caption.SetActive(false);
        }

        //Hide all tutorial buttons
        foreach (var button in tutorialButtons)
        {
            // Fades over a short time instead of setting alpha directly, which also replaces any
            // fade in progress.
            button.DOFade(0, 0.01f);
        }

        TopArea.SetParent(TopAreaParent);
    }
	
	//We use NEXT button on popup
	public void OnTutorialNextPressed () 
	{
		tutorialStep++;
		//We need 4 steps
		if (tutorialStep < 4)
		{
			ShowTutorialStep(tutorialStep, 0f);
		}
		//Hide popup if tutorial finished
		else
		{
			HideTutorial();
			GameplayManager.instance.OnTutorialFinished();
		}
	}
	
	//Use progress bar
	public void ProgressBar (int previousLevel, int currentLevel, int max, Action onComplete) 
	{
		//Scale progress bar
		progressBar.transform.DOScale(Vector3.one, buttonScaleTime).SetEase(Ease.OutBack).SetDelay(blackoutFadeTime + boxScaleTime + answerScaleTime);
		//Setup progress bar text
		progressBarText.text = currentLevel + "/" + max;
		
		//Animate progress bar and call completion
		DOTween.To(x => bhindImage.fillAmount = x, 1f / max * previousLevel, 1f / max * currentLevel, 0.8f).SetDelay(blackoutFadeTime + boxScaleTime + answerScaleTime + buttonScaleTime)
         .OnComplete(() => onComplete());
	}
	
	//Set new question
	public void SetQuestion (Question question, int index = -1, bool instantly = false) {
		questionImage.SetQuestion (question, index);
		questionImage.ShowQuestion (index, instantly);
		bottomBar.SwitchQuestionType(question.type);
	}
	
	//Report button on result popup
	public void OnReportButton () {
		GameplayManager.instance.OnReportButtonPressed ();
    }

	/// <summary>
	/// Values are explicit, so any stored or serialized numbers keep their meaning if members are
	/// reordered.
	/// </summary>
	public enum PuzzleResult
	{
		Correct = 0,
		Incorrect = 1,
		TimeUp = 2,
		IntermediateCorrect = 3,
	}
}
