using System;

/// <summary>
/// A level of the map: how many questions it asks and what passing it gives.
/// </summary>
[Serializable]
public class LevelSetup
{
    public int MaxQuestions;
    public int Coins;
    public int Hints;
}
