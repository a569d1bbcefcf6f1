/*
 * Declares the game's achievement table and the evaluator functions that score each entry.
 * AchievementsDeclaration builds a fresh array in which each entry carries a static evaluator from
 * this class and an argument array. An evaluator receives its Achievement, reads the player's
 * statistics from the GameplayStatistics or Ranks singletons keyed by a.UserData, and returns a
 * progress value. Most evaluators return a ratio clamped to 0..1, boolean ones return exactly 0 or
 * 1, and the rank evaluators test an inclusive position range read from a.Args. LongSession also
 * fires an event as a side effect.
 */
using System;
using Parse;
using UnityEngine;
 
public static class AchievementRules
{
    /// <summary>
    /// Builds new Achievement objects on every call, so each caller gets its own set. Entries that
    /// share an evaluator, such as the ten consecutive-answer tiers, differ only by the threshold
    /// in their object array.
    /// </summary>
    public static Achievement[] AchievementsDeclaration()
    {

        // The evaluators unbox their arguments with (int), so every argument array here must hold
        // int literals; a boxed long or double would throw InvalidCastException when the evaluator
        // runs. Rank entries pass an inclusive {low, high} position pair, threshold entries pass a
        // single {n}, and the rest pass an empty array.
        return new Achievement[]
        {
            
            new Achievement("facebookSignedIn", "I like Free Coins", "Sign in with your Facebook account", "achieve_login_with_fb", 300, "fbsignin.png", new []{"SA_FacebookSignIn"}, FacebookSignIn, new object[0], true),
            new Achievement("friendsInvited2", "Don't Want To Be Alone", "Invite 2 friends", "achieve_invite_2_friends", 10, "invite2.png", new[]{"SA_FriendsInvitedCount"}, FriendInvited2, new object[0], true),
            new Achievement("firnedsInvited5", "Mr Friendly", "Invite 5 Friends", "achieve_invite_5_friends", 3, "invite5.png", new[]{"SA_FriendsInvitedCount"}, FriendInvited5, new object[0], true),
            new Achievement("gameRated", "Kill The Messenger", "Rate the game", "achieve_rate_game", 3, "rategame.png", new[]{"SA_GameRated"}, GameRated, new object[0], true),
            new Achievement("feedbackSent", "Pointless Achievement", "Send feedback", "achieve_send_feedback", 2, "feedbacksent.png", new[]{"SA_FeedbackSent"}, FeedbackSent, new object[0], true),
            new Achievement("askfriendshelp", "Lean On Me", "Ask friends for help", "achieve_ask_for_help", 3, "askfriendshelp.png", new[]{"SA_FriendsHelpAsked"}, FriendHelpAsked, new object[0], true),
            new Achievement("shareanswer", "Show Off", "Share your correct answer with friends", "achieve_share_correct", 3, "shareanswer.png", new[]{"SA_AnswerShared"}, AnswerShared, new object[0], true),
            new Achievement("weeklyranks1", "Cyclops Are Kings Amongst The Blinds", "Win first place in the Weekly Ranking", "achieve_weekly_1", 100, "weeklyranks1.png", new[]{"Q_WeeklyRanksData"}, WeeklyRanks, new object[]{0, 0}, true),
            new Achievement("alltimeranks1", "King Kong", "Rank #1 in All Time", "achieve_alltime_1", 300, "alltimeranks1.png", new[]{"Q_AllTimeRankPosition"}, AllTimeRanks, new object[]{0, 0}, true),
            new Achievement("alltimeranks2", "Ambitious", "Rank top 3 in All Time", "achieve_alltime_3", 100, "alltimeranks2.png", new[]{"Q_AllTimeRankPosition"}, AllTimeRanks, new object[]{1, 2}, true),
            new Achievement("alltimeranks3", "Paper or Plastic", "Rank top 5 in All Time", "achieve_alltime_5", 65, "alltimeranks3.png", new[]{"Q_AllTimeRankPosition"}, AllTimeRanks, new object[]{3, 4}, true),
            new Achievement("alltimeranks4", "Over The Rainbow", "Rank top 7 in All Time", "achieve_alltime_7", 50, "alltimeranks4.png", new[]{"Q_AllTimeRankPosition"}, AllTimeRanks, new object[]{5, 6}, true),
            new Achievement("alltimeranks5", "Open Bar", "Rank top 8 in All Time", "achieve_alltime_8", 30, "alltimeranks5.png", new[]{"Q_AllTimeRankPosition"}, AllTimeRanks, new object[]{7, 7}, true),
            new Achievement("alltimeranks6", "Free Drink", "Rank top 10 in All Time", "achieve_alltime_10", 20, "alltimeranks6.png", new[]{"Q_AllTimeRankPosition"}, AllTimeRanks, new object[]{8, 9}, true),
            new Achievement("levelsonroll1", "Double Rainbow", "Passing 5 levels without loosing a life", "achieve_5_onroll", 6, "levelsonroll1.png", new[]{"GP_LevelsPassedOnRoll"}, LevelsOnRoll1, new object[0], true),
            new Achievement("earncoins", "Baller Status", "Earn 200+ coins in one level", "achieve_earn_200_coins", 50, "earncoins.png", new[]{"GP_MaxCoinReward"}, EarnCoins, new object[0], true),
            new Achievement("longsession", "Dedication", "Play for 4 consecutive hours in one day", "achieve_4_hours_play", 100, "longsession.png", new[]{"GP_LongSession"}, LongSession, new object[0], true),
            new Achievement("overtake", "A slap In The Face", "Pass one of your friends on any levels", "achieve_pass_friend", 25, "overtake.png", new[]{"GP_OvertakesCount"}, Overtake, new object[0], true),
            new Achievement("quickanswers", "Speedy Gonzalez", "Answer 10 questions under 10 seconds", "achieve_10q_for_10s", 60, "quickanswers.png", new[]{"Q_AnsweredQuick"}, QuickAnswers, new object[0], true),
            new Achievement("itchyscratchy", "Scratching The Surface", "Answer itchy and scratchy correctly", "achieve_itchy_scratchy", 5, "itchyscratchy.png", new[]{"Q_AnsweredItchyScratchy"}, ItchyScratchy, new object[0], true),
            new Achievement("qconsequtive1", "Third Time's A Charm", "Answer 10 consecutive questions correctly", "achieve_correct_10_onroll", 3, "qconsequtive1.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {10}, true),
            new Achievement("qconsequtive2", "Winning Streak", "Answer 25 consecutive questions correctly", "achieve_correct_25_onroll", 6, "qconsequtive2.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {25}, true),
            new Achievement("qconsequtive3", "Expert", "Answer 50 consecutive questions correctly", "achieve_correct_50_onroll", 12, "qconsequtive3.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {50}, true),
            new Achievement("qconsequtive4", "Genius", "Answer 100 consecutive questions correctly", "achieve_correct_100_onroll", 15, "qconsequtive4.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {100}, true),
            new Achievement("qconsequtive5", "Quarter Pound", "Answer 150 consecutive questions correctly", "achieve_correct_150_onroll", 25, "qconsequtive5.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {150}, true),
            new Achievement("qconsequtive6", "Professor", "Answer 200 consecutive questions correctly", "achieve_correct_200_onroll", 30, "qconsequtive6.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {200}, true),
            new Achievement("qconsequtive7", "Chief", "Answer 250 consecutive questions correctly", "achieve_correct_250_onroll", 100, "qconsequtive7.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {250}, true),
            new Achievement("qconsequtive8", "Mentor", "Answer 300 consecutive questions correctly", "achieve_correct_300_onroll", 150, "qconsequtive8.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {300}, true),
            new Achievement("qconsequtive9", "Unstoppable", "Answer 400 consecutive questions correctly", "achieve_correct_400_onroll", 275, "qconsequtive9.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {400}, true),
            new Achievement("qconsequtive10", "Master", "Answer 500 consecutive questions correctly", "achieve_correct_500_onroll", 350, "qconsequtive10.png", new[]{"Q_AnsweredCorrectOnRoll"}, ConsequtiveQuestions, new object[] {500}, true),
            
            new Achievement("totalanswers25", "Slow Like Molasses", "Answer 25 questions", "achieve_answer_25", 6, "totalanswers25.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {25}, true),
            new Achievement("totalanswers100", "Peace Of Cake", "Answer 100 questions", "achieve_answer_100", 15, "totalanswers100.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {100}, true),
            new Achievement("totalanswers200", "Nerd", "Answer 200 questions", "achieve_answer_200", 27, "totalanswers200.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {200}, true),
            new Achievement("totalanswers300", "Know It All", "Answer 300 questions", "achieve_answer_300", 50, "totalanswers300.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {300}, true),
            new Achievement("totalanswers400", "Graduation Day", "Answer 400 questions", "achieve_answer_400", 100, "totalanswers400.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {400}, true),
            new Achievement("totalanswers500", "The Obsession", "Answer 500 questions", "achieve_answer_500", 150, "totalanswers500.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {500}, true),
            new Achievement("totalanswers600", "Revenge of the Nerds", "Answer 600 questions", "achieve_answer_600", 250, "totalanswers600.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {600}, true),
            new Achievement("totalanswers700", "You Made Your Point", "Answer 700 questions", "achieve_answer_700", 325, "totalanswers700.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {700}, true),
            new Achievement("totalanswers800", "Politic As Usual", "Answer 800 questions", "achieve_answer_800", 400, "totalanswers800.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {800}, true),
            new Achievement("totalanswers1000", "I Get Busy", "Answer 1000 questions", "achieve_answer_1000", 500, "totalanswers1000.png", new[]{"Q_AnsweredCorrectOnRoll"}, TotalQuestions, new object[] {1000}, true),

            new Achievement("correctanswers20", "2000's Baby", "Answer 20 questions Correctly", "achieve_correct_20", 20, "correctanswers20.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {20}, true),
            new Achievement("correctanswers80", "80's Baby", "Answer 80 questions Correctly", "achieve_correct_80", 80, "correctanswers80.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {80}, true),
            new Achievement("correctanswers90", "90's Baby", "Answer 90 questions Correctly", "achieve_correct_90", 90, "correctanswers90.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {90}, true),
            new Achievement("correctanswers250", "Smarty Pants", "Answer 250 questions Correctly", "achieve_correct_250", 125, "correctanswers250.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {250}, true),
            new Achievement("correctanswers500", "Greedy Genius", "Answer 500 questions Correctly", "achieve_correct_500", 300, "correctanswers500.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {500}, true),
            new Achievement("correctanswers800", "Wow!", "Answer 800 questions Correctly", "achieve_correct_800", 325, "correctanswers800.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {800}, true),
            new Achievement("correctanswers1000", "Really??", "Answer 1000 questions Correctly", "achieve_correct_1000", 400, "correctanswers1000.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {1000}, true),
            new Achievement("correctanswers1200", "Beast Mode", "Answer 1200 questions Correctly", "achieve_correct_1200", 500, "correctanswers1200.png", new[]{"Q_AnsweredCorrect"}, CorrectAnswers, new object[] {1200}, true),

            new Achievement("reachlastlevel", "Get Some Sun", "Reach level 167", "achieve_last_level", 0, "reachlastlevel.png", new[]{"GP_LevelsPassed"}, ReachLastLevel, new object[0], true),
        };
    }

    /// <summary>
    /// Convert.ToSingle on a bool yields 1 for true and 0 for false, so this achievement has no
    /// partial progress: it is either untouched or complete.
    /// </summary>
    public static float FacebookSignIn(Achievement a)
    {
        return Convert.ToSingle(Singleton<GameplayStatistics>.Instance.GetBoolValue("SA_FacebookSignIn", "isFacebookLoggedIn", a.UserData));
    }

    /// <summary>
    /// The float cast comes before the division; without it, integer division would make 1 invite
    /// score 0 instead of 0.5. Three or more invites give 1.5 or more, which Clamp01 caps at 1.
    /// </summary>
    public static float FriendInvited2(Achievement a)
    {
        return Mathf.Clamp01((float) Singleton<GameplayStatistics>.Instance.GetInvitesCount(a.UserData) / 2);
    }

    /// <summary>
    /// Same scheme with a target of 5, so 2 invites score 0.4.
    /// </summary>
    public static float FriendInvited5(Achievement a)
    {
        return Mathf.Clamp01((float)Singleton<GameplayStatistics>.Instance.GetInvitesCount(a.UserData) / 5);
    }

    public static float GameRated(Achievement a)
    {
        // Same all-or-nothing scoring as FacebookSignIn, through the same three-argument
        // GetBoolValue call shape.
        return Convert.ToSingle(Singleton<GameplayStatistics>.Instance.GetBoolValue("SA_GameRated", "isGameRated" ,a.UserData));
    }

    public static float FeedbackSent(Achievement a)
    {
        // All-or-nothing like FacebookSignIn, but through the two-argument GetBoolValue overload.
        return Convert.ToSingle(Singleton<GameplayStatistics>.Instance.GetBoolValue("SA_FeedbackSent", a.UserData));
    }

    public static float FriendHelpAsked(Achievement a)
    {
        // Same two-argument boolean scoring as FeedbackSent, so the result is exactly 0 or 1.
        return Convert.ToSingle(Singleton<GameplayStatistics>.Instance.GetBoolValue("SA_FriendsHelpAsked", a.UserData));
    }

    public static float AnswerShared(Achievement a)
    {
        // Same two-argument boolean scoring as FeedbackSent, so the result is exactly 0 or 1.
        return Convert.ToSingle(Singleton<GameplayStatistics>.Instance.GetBoolValue("SA_AnswerShared", a.UserData));
    }
    /// <summary>
    /// Scores 1 only when LastWeeklyPlace falls inside the inclusive range a.Args[0]..a.Args[1],
    /// and 0 otherwise. With the declared {0, 0}, only place 0 qualifies.
    /// </summary>
    public static float WeeklyRanks(Achievement a)
    {
        Ranks.WeeklyData wd = Singleton<Ranks>.Instance.GetWeeklyData(a.UserData);
        // When there is no weekly data yet, this returns no progress instead of throwing on
        // wd.LastWeeklyPlace.
        if (wd == null)
            return 0;
        int res = wd.LastWeeklyPlace;
        if ((int) a.Args[0] <= res && (int) a.Args[1] >= res)
        {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Uses the same inclusive range test as WeeklyRanks, applied to the stored all-time position.
    /// The declared bands {0,0}, {1,2}, {3,4}, {5,6}, {7,7} and {8,9} do not overlap. A position of
    /// 1 therefore completes only alltimeranks2 and scores 0 on alltimeranks1 and alltimeranks3.
    /// </summary>
    public static float AllTimeRanks(Achievement a)
    {
        int res = Singleton<GameplayStatistics>.Instance.GetIntValue("Q_AllTimeRankPosition", a.UserData);
        if ((int) a.Args[0] <= res && (int) a.Args[1] >= res)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Measures the streak of levels passed against a target of 5: a streak of 3 scores 0.6, and 5
    /// or more scores 1.
    /// </summary>
    public static float LevelsOnRoll1(Achievement a)
    {
        return Mathf.Clamp01((float)Singleton<GameplayStatistics>.Instance.GetIntValue("GP_LevelsPassedOnRoll", a.UserData) / 5);
    }

    /// <summary>
    /// Measures the largest recorded coin reward against 200, so a reward of 150 scores 0.75.
    /// </summary>
    public static float EarnCoins(Achievement a)
    {
        return Mathf.Clamp01((float)Singleton<GameplayStatistics>.Instance.GetIntValue("GP_MaxCoinReward", a.UserData) / 200);
    }

    /// <summary>
    /// The 1f literal makes the division floating point. If GetMaxLevel returned 168, the divisor
    /// would be 167, so level 167 scores 1 and level 80 scores about 0.48.
    /// </summary>
    public static float ReachLastLevel(Achievement a)
    {
        return Mathf.Clamp01(Singleton<GameplayStatistics>.Instance.GetCurrentLevel(a.UserData) / (Singleton<GameplayStatistics>.Instance.GetMaxLevel() - 1f));
    }

    /// <summary>
    /// A stored true flag short-circuits to 1. Otherwise progress is Time.time, the seconds since
    /// the app started, divided by 14400 seconds (4 hours times 3600).
    /// </summary>
    public static float LongSession(Achievement a)
    {
        if (Singleton<GameplayStatistics>.Instance.GetBoolValue("GP_LongSession", a.UserData))
            return 1;
        float time = Time.time / 14400;
        // Once the 4 hours have elapsed, the event fires only when a.UserData equals
        // ParseManager.user.userData. This check runs on each evaluation until the stored flag
        // reads true, so the event can fire more than once.
        if (time >= 1 && a.UserData == ParseManager.user.userData)
        {
            new RenreVia.LongSession().FireEvent();
        }
        return Mathf.Clamp01(time); 
    }

    /// <summary>
    /// There is no divisor here: a count of 0 scores 0, and any count of 1 or more is clamped to 1.
    /// </summary>
    public static float Overtake(Achievement a)
    {
        return Mathf.Clamp01(Singleton<GameplayStatistics>.Instance.GetIntValue("GP_OvertakesCount", a.UserData));
    }

    /// <summary>
    /// Measures quick answers against 10, so 4 quick answers score 0.4.
    /// </summary>
    public static float QuickAnswers(Achievement a)
    {
        return Mathf.Clamp01((float)Singleton<GameplayStatistics>.Instance.GetIntValue("Q_AnsweredQuick", a.UserData) / 10);
    }

    public static float ItchyScratchy(Achievement a)
    {
        // Measures the count against 2, so a single recorded answer scores 0.5.
        return Mathf.Clamp01((float) Singleton<GameplayStatistics>.Instance.GetIntValue("Q_AnsweredItchyScratchy", a.UserData)/2);
    }

    /// <summary>
    /// Returns 0 for an empty or null first argument before the (int) unbox is reached. The
    /// threshold comes from a.Args[0]: a current streak of 30 scores 0.6 against {50} and clamps to
    /// 1 against {25}.
    /// </summary>
    public static float ConsequtiveQuestions(Achievement a)
    {
        if (a.Args.Length <= 0 || a.Args[0] == null)
            return 0;
        // Assigning the unboxed int to a float makes value / max a float division, which keeps
        // fractional progress.
        float max = (int) a.Args[0];
        float value = Singleton<GameplayStatistics>.Instance.GetIntValue("Q_AnsweredCorrectOnRoll", a.UserData);
        return Mathf.Clamp01(value / max);
    }
    
    /// <summary>
    /// Same threshold scheme as ConsequtiveQuestions, applied to the Q_AnsweredTotal statistic. For
    /// example, 150 answers score 0.75 against the {200} tier.
    /// </summary>
    public static float TotalQuestions(Achievement a)
    {
        if (a.Args.Length <= 0 || a.Args[0] == null)
            return 0;
        float max = (int) a.Args[0];
        float value = Singleton<GameplayStatistics>.Instance.GetIntValue("Q_AnsweredTotal", a.UserData);
        return Mathf.Clamp01(value / max);
    }
    
    /// <summary>
    /// Same threshold scheme, applied to the correct-answer count. 100 correct answers clamp to 1
    /// against the {80} tier and score 0.4 against {250}.
    /// </summary>
    public static float CorrectAnswers(Achievement a)
    {
        if (a.Args.Length <= 0 || a.Args[0] == null)
            return 0;
        float max = (int)a.Args[0];
        float value = Singleton<GameplayStatistics>.Instance.GetIntValue("Q_AnsweredCorrect", a.UserData);
        return Mathf.Clamp01(value / max);
    }
}
