/*
 * Loads the question list once from the Questions text asset and hands questions out by index. The
 * JSON wraps the array in an object with a questions field, because JsonUtility reads only objects
 * at the top level. An index outside 0 to Count minus 1 throws.
 */
using System;
using UnityEngine;

/// <summary>
/// The questions shipped in Resources/Questions.
/// </summary>
public class QuestionManager
{
    protected Question[] _questions;

    [Serializable]
    public class QuestionList
    {
        public Question[] questions;
    }

    public QuestionManager()
    {
        _questions = JsonUtility.FromJson<QuestionList>(Resources.Load<TextAsset>("Questions").text).questions;
    }

    public int Count
    {
        get { return _questions.Length; }
    }

    public Question GetQuestion(int index)
    {
        return _questions[index];
    }
}
