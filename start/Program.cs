// The start: plays the Unity engine's part on the engine stand-in. It builds the game's scene as the
// scene file would (blank placeholders for art) and runs the frame loop, printing the log.
using System;
using UnityEngine;

public static partial class GameScene
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0]) : 20f;
        Build();
        EngineHost.Run(seconds);
        Console.WriteLine("Ran " + seconds + " s of frames; level " + ParseManager.user.GetData<int>("gameplayLevel") + ", " + Debug.Errors.Count + " errors logged.");
    }

    /// <summary>
    /// Resets the stand-ins and builds the game's scene; Awake and OnEnable run when it is built,
    /// Start on the first frame.
    /// </summary>
    public static void Build()
    {
        EngineHost.Reset();
        SendPushRequest.ApiUrl = OneSignal.StartService();
        EngineHost.LoadScene(() =>
        {
            BuildPlayer();
            BuildAchievements();
            BuildPopups();
            BuildGameplay();
            BuildVehicles();
            BuildChallenges();
            BuildMap();
            BuildCore();
            Wire();
        });
    }

    static void BuildPlayer()
    {
        var player = Make("Player");
        Add<ParseManager>(player);
        Add<Localization.LocalizationManager>(player);
        Add<LivesCounter>(player);
    }

    static void BuildCore()
    {
        var core = Make("Core");
        Add<ExtraParseInitialization>(core);
        Add<Config>(core);
        Add<InitPush>(core);
    }

    static void Wire()
    {
        UnityEngine.Object.FindObjectOfType<GameplayLayout>().SnapshotPrefab = QuestionSnapshotPrefab;
    }

    static GameObject Make(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform);
        }
        return go;
    }

    static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    static Sprite Blank(string name)
    {
        return Resources.Load<Sprite>(name);
    }
}
