/*
 * Records the question type passed to SwitchQuestionType and a tutorial flag that ShowTutorial
 * sets and FinishTutorial clears.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;

public class GameplayBottomBar : MonoBehaviour
{
    public GameObject ButtonToHide;
    
    private Question.QuestionType _type;
    private bool _tutorial;

    public void SwitchQuestionType(Question.QuestionType type)
    {
        _type = type;
    }

    public void ShowTutorial()
    {
        _tutorial = true;
    }

    public void FinishTutorial()
    {
        _tutorial = false;
    }
}
