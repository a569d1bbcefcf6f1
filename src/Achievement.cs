/*
 * Describes one achievement: display data, a coin reward, the stat ids that trigger a re-check,
 * and a rule scoring progress, which the manager treats as unlocked at 1 or more. The image
 * constructors chain into the stat-based one and either take a sprite or look one up by name.
 */
using System;
using UnityEngine;
using Parse;
using Spine;
using Spine.Unity;

[Serializable]
public class Achievement
{
    public UnityEngine.Sprite Image;
    public string Name, Description, DescriptionStringId;
    public int Reward;
    public string Id;

    public string[] StatsOfInterest = new string[0];
    /// <summary>
    /// The default rule yields 0, and the constructor adds the given rule with +=. Invoking a
    /// multicast Func returns the last delegate's result, so the given rule's score is the one
    /// used.
    /// </summary>
    public Func<Achievement, float> CheckRule = (a) => 0;

    public object[] Args = new object[0];

    public bool HasProgress;
    public bool Unlocked;

    private ParseObject _userData;

    public Achievement(string id, string name, string desc, string descStringId, int reward, string imagePath, string[] stats, Func<Achievement, float> rule, object[] args, bool hasProgress):
        this(id, name, desc, descStringId, reward, stats, rule, args, hasProgress)
    {
        // Drops the .png suffix so the path matches a sprite name in the holder.
        imagePath = imagePath.Replace(".png",string.Empty);
        Image = AchievementManager.Instance.AchievementSpritesHolder.GetSpriteByName(imagePath);
    }

    public Achievement(string id, string name, string desc, string descStringId, int reward, UnityEngine.Sprite sprite, string[] stats, Func<Achievement, float> rule, object[] args, bool hasProgress) :
        this(id, name, desc, descStringId, reward, stats, rule, args, hasProgress)
    {
        Image = sprite;
    }

    public Achievement(string id, string name, string desc, string descStringId, int reward, string[] stats, Func<Achievement, float> rule, object[] args, bool hasProgress)
    {
        Id = id;
        Name = name;
        Description = desc;
        DescriptionStringId = descStringId;
        Reward = reward;
        StatsOfInterest = stats;
        CheckRule += rule;
        HasProgress = hasProgress;
        Args = args;
    }

    public ParseObject UserData
    {
        // Falls back to the current user's data when no specific object was set.
        get { return _userData == null ? ParseManager.user.userData : _userData; }
        set { _userData = value; }
    }
}
