using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Snapshot layout of a question and its four answers; the statics are set before the layout is
/// instantiated.
/// </summary>
public class QuestionSnapshot : MonoBehaviour, SnapshotBooth.ISnapshotable
{
    public static Sprite Icon;
    public static string Text;
    public static Question.QuestionType Type;
    public static string Answer1;
    public static string Answer2;
    public static string Answer3;
    public static string Answer4;

    public Image iconImage;
    public Text questionText;
    public Text[] answerTexts;

    void Awake()
    {
        // An image question shows its picture and a text question its text.
        iconImage.sprite = Icon;
        iconImage.gameObject.SetActive(Type == Question.QuestionType.ImageQuestion);
        questionText.text = Text;
        questionText.gameObject.SetActive(Type == Question.QuestionType.TextQuestion);

        answerTexts[0].text = Answer1;
        answerTexts[1].text = Answer2;
        answerTexts[2].text = Answer3;
        answerTexts[3].text = Answer4;
    }
}
