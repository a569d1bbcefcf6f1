using System;
using UnityEngine;

/// <summary>
/// A question with four answers. It is an image question when it names an image.
/// </summary>
[Serializable]
public class Question
{
    public enum QuestionType
    {
        TextQuestion,
        ImageQuestion
    }

    public string questionText;
    public string image;
    public string[] answers;
    public int rightAnswer;
    public string hint;
    public string author;

    public QuestionType type
    {
        get { return string.IsNullOrEmpty(image) ? QuestionType.TextQuestion : QuestionType.ImageQuestion; }
    }

    public Sprite GetSprite()
    {
        return Resources.Load<Sprite>(image);
    }
}
