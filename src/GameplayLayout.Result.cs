/*
 * Drives the gameplay layout's overlays with DOTween: the result screen after an answer, the hint
 * box and the tutorial steps. ShowResultScreen chains its tweens by delay: the blackout fades in,
 * then the box grows, then the symbol, caption and rewards appear together, then the buttons.
 * HideResultScreen plays them in reverse, and the blackout is switched off only in the fade's
 * completion callback. The hint box and the power-up popup share state through isShowingPopup and
 * isShowingHint. Every element these methods show starts at zero or flattened scale, so show
 * tweens grow it and hide tweens shrink it back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class GameplayLayout
{
	//Show result screen: Correct passes the level, IntermediateCorrect goes on to the next question
	public void ShowResultScreen (PuzzleResult puzzleResult, Question question, int levelNumber, int coinsCount, int hintsCount)
	{
		result = puzzleResult;
		// Both click flags start false for each result. HideResultScreen reads wasContinueClicked
		// when its fade ends.
		wasContinueClicked = false;
		wasShareClicked = false;
		bool isRight = result == PuzzleResult.Correct || result == PuzzleResult.IntermediateCorrect;

		//Blackout, with the question drawn over it
		resultBlackout.gameObject.SetActive(true);
		resultBlackout.DOColor(new Color(0, 0, 0, blackoutFadePercentage), blackoutFadeTime);
		foreach (var image in QuestionImageRoot.GetComponentsInChildren<Graphic>())
		{
			image.material = OverlayUIMaterial;
		}

		//Box, symbol and caption
		box.rectTransform.DOScale(Vector3.one, boxScaleTime).SetEase(Ease.OutBack).SetDelay(blackoutFadeTime);
		// Timeline example: with blackoutFadeTime 0.3 and boxScaleTime 0.4, the symbol, caption
		// and rewards start at 0.7 s. With symbolScaleTime 0.2, the buttons start at 0.9 s.
		float symbolDelay = blackoutFadeTime + boxScaleTime;
		// The check covers both kinds of right answer; the cross is only for Incorrect and the
		// alarm only for TimeUp.
		check.enabled = isRight;
		cross.enabled = result == PuzzleResult.Incorrect;
		alarm.enabled = result == PuzzleResult.TimeUp;
		// All three symbols grow, but only the one enabled above is drawn. For a result outside
		// these four, none is.
		foreach (var symbol in new[] { check, cross, alarm })
		{
			symbol.rectTransform.DOScale(Vector3.one, symbolScaleTime).SetEase(Ease.OutBack).SetDelay(symbolDelay);
		}
		switch (result)
		{
			case PuzzleResult.Correct:
				// The captions are string ids that the LocalizedText looks up.
				resultCaption.text = "result_level_passed";
				resultCaption.TextComponent.color = winTextColor;
				break;
			case PuzzleResult.IntermediateCorrect:
				resultCaption.text = "result_correct";
				resultCaption.TextComponent.color = correctTextColor;
				break;
			case PuzzleResult.Incorrect:
				resultCaption.text = "result_wrong";
				resultCaption.TextComponent.color = wrongTextColor;
				break;
			// TimeUp and any other result land here, with the wrong-answer colour.
			default:
				resultCaption.text = "result_time_up";
				resultCaption.TextComponent.color = wrongTextColor;
				break;
		}
		// Only Y is scaled, so the caption unfolds vertically from its flattened start.
		resultCaption.TextComponent.rectTransform.DOScaleY(1, captionScaleTime).SetEase(Ease.OutBack).SetDelay(symbolDelay);

		//A right answer is shared, a wrong one asked about
		shareCaption.enabled = isRight;
		askCaption.enabled = !isRight;
		facebookShareIcon.enabled = isRight;
		askShareIcon.enabled = !isRight;
		// The platform share icons are always hidden on this screen.
		iosShareIcon.enabled = false;
		androidShareIcon.enabled = false;

		// The author widget is always given the author, even when an empty author hides its
		// section.
		ReportAuthorSection.SetActive(!string.IsNullOrEmpty(question.author));
		AuthorWidget.SetAuthor(question.author);

		//Rewards of a passed level
		coinsRewardBlock.SetActive(result == PuzzleResult.Correct);
		if (result == PuzzleResult.Correct)
		{
			// Only a passed level shows rewards, and they start with the symbols.
			ShowRewards(levelNumber, coinsCount, hintsCount, 0, symbolDelay);
		}
		else
		{
			// The coins block is already switched by the line above; the other two blocks are
			// hidden here for every other result.
			hintsRewardBlock.SetActive(false);
			donutsRewardBlock.SetActive(false);
		}

		float buttonDelay = symbolDelay + symbolScaleTime;
		continueButton.DOScale(Vector3.one, buttonScaleTime).SetEase(Ease.OutBack).SetDelay(buttonDelay);
		shareButton.DOScale(Vector3.one, buttonScaleTime).SetEase(Ease.OutBack).SetDelay(buttonDelay);
		PlaySound();
	}

	//Hide result screen; the blackout is disabled once it is transparent, unless the next result is already shown
	public void HideResultScreen ()
	{
		// Every hide tween starts at once except the box, which waits answerScaleTime so its
		// contents shrink first.
		continueButton.DOScale(Vector3.zero, buttonScaleTime).SetEase(Ease.InBack);
		shareButton.DOScale(Vector3.zero, buttonScaleTime).SetEase(Ease.InBack);
		foreach (var symbol in new[] { check, cross, alarm })
		{
			symbol.rectTransform.DOScale(Vector3.zero, symbolScaleTime).SetEase(Ease.InBack);
		}
		resultCaption.TextComponent.rectTransform.DOScaleY(0, captionScaleTime).SetEase(Ease.InBack);
		levelCompletedText.TextComponent.rectTransform.DOScaleY(0, answerScaleTime).SetEase(Ease.InBack);
		HideRewards();
		progressBar.transform.DOScale(Vector3.zero, buttonScaleTime).SetEase(Ease.InBack);
		box.rectTransform.DOScale(Vector3.zero, boxScaleTime).SetEase(Ease.InBack).SetDelay(answerScaleTime);
		// ShowResultScreen clears wasContinueClicked. A fade that ends after a new result has
		// begun therefore leaves the blackout active.
		resultBlackout.DOColor(new Color(0, 0, 0, 0), blackoutFadeTime).OnComplete(() => {
			if (wasContinueClicked)
			{
				DisableResultBlackout();
			}
		});
	}

	//Show hint box; it takes over the blackout of the power-up popup
	public void ShowHint (string hint)
	{
		// The power-up popup is hidden with zero duration and its flag is cleared, so the hint box
		// replaces it.
		isShowingPopup = false;
		popup.Hide(0);
		isShowingHint = true;
		hintText.text = hint;
		hintBlackout.gameObject.SetActive(true);
		hintBlackout.DOColor(new Color(0, 0, 0, blackoutFadePercentage), blackoutFadeTime);
		// The box starts growing one popupShowTime after the blackout begins fading in.
		hintBox.DOScale(Vector3.one, popupShowTime).SetEase(Ease.OutBack).SetDelay(popupShowTime);
	}

	//Hide hint box and go back to the question
	public void HideHint ()
	{
		isShowingHint = false;
		hintBox.DOScale(Vector3.zero, popupShowTime).SetEase(Ease.InBack);
		// The blackout waits popupShowTime for the box to shrink before fading.
		// DisableHintBlackout runs once that fade completes.
		hintBlackout.DOColor(new Color(0, 0, 0, 0), blackoutFadeTime).OnComplete(DisableHintBlackout).SetDelay(popupShowTime);
	}

	//Show caption of the step; instructions on steps 0-2, buttons on the last step
	protected void ShowTutorialStep (int step, float delay)
	{
		// Exactly one caption is active for a step in range. A step outside the array leaves all
		// of them inactive.
		for (int i = 0; i < tutorialCaptions.Length; i++)
		{
			tutorialCaptions[i].SetActive(i == step);
		}
		for (int i = 0; i < tutorialIndicators.Length; i++)
		{
			// Example: step 2 turns on only the third indicator.
			tutorialIndicators[i].isOn = i == step;
		}
		// Step 3 is the last: the instructions fade out and the buttons fade in. Every other step
		// does the reverse.
		bool isLastStep = step == 3;
		tutorialInstructions.DOFade(isLastStep ? 0 : 1, answerScaleTime).SetDelay(delay);
		foreach (var button in tutorialButtons)
		{
			button.DOFade(isLastStep ? 1 : 0, answerScaleTime).SetDelay(delay);
		}
	}
}
