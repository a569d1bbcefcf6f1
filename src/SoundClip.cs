/// <summary>
/// The sounds the game can play, each mapped to its own Sound entry.
/// </summary>
public enum SoundClip
{
    CorrectAnswer,
    IncorrectAnswer,
    Explosion,
    ItemPress,
    ItemRelease,
    MapMusic,
    Unlock,
    LevelComplete,
    CollectCoins
}
