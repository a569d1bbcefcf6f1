using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the question on the gameplay screen: its text, and its picture for an image question.
/// </summary>
public class QuestionImageController : MonoBehaviour
{
    public Image image;
    public Text text;
    public float showTime = 0.3f;

    public void SetQuestion(Question question, int index)
    {
        text.text = question.questionText;
        image.enabled = question.type == Question.QuestionType.ImageQuestion;
        if (image.enabled)
        {
            image.sprite = question.GetSprite();
        }
    }

    public void ShowQuestion(int index, bool instantly)
    {
        if (instantly)
        {
            transform.localScale = Vector3.one;
        }
        else
        {
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, showTime).SetEase(Ease.OutBack);
        }
    }
}
