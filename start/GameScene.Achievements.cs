using UnityEngine;

public static partial class GameScene
{
    static void BuildAchievements()
    {
        Add<RenreVia.EventManager>(Make("EventManager"));
        Add<GameplayStatistics>(Make("GameplayStatistics"));
        Add<Ranks>(Make("Ranks"));

        var managerObject = Make("AchievementManager");
        var sprites = Add<VehiclesHolder>(Make("AchievementSprites", managerObject));
        sprites.ResourcesPath = AchievementManager.AchievementResourcesPath;
        Add<AchievementManager>(managerObject).AchievementSpritesHolder = sprites;
    }
}
