/*
 * Builds one outgoing challenge draft at a time and turns it into backend records. InitChallenge
 * drops any unsaved draft and starts a fresh one owned by the current user. SetChallengeParams and
 * SetOpponentParam then write preset values and the opponent straight into the draft, so they must
 * come after InitChallenge. CreateChallenges looks up the opponents' user-data rows and hands back
 * one copy of the draft per opponent. SaveChallenge stores the draft itself as StandBy and pushes
 * a notice to its opponent. Both coroutines check their backend task once per frame instead of
 * blocking.
 */
using System.Linq;
using Parse;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using System;

public class ChallengeMaster : MonoBehaviour
{
    private Challenge _newChallenge;

    public Challenge NewChallenge { get { return _newChallenge; } }

    public void InitChallenge()
    {
        if (_newChallenge != null)
        {
            // This is only a warning; the old draft is still dropped by the next call.
            Debug.LogWarning(name + ": Overriding object which was not saved before");
        }

        CancelChallenge();
        _newChallenge = new Challenge();

        _newChallenge.challenger = ParseManager.user.userData;
        _newChallenge.status = Challenge.ChallengeStatus.None;
        _newChallenge.opponentNotified = false;
        _newChallenge.challengerNotified = false;
        _newChallenge.targetLevel = 0;
        _newChallenge.startLevel = 0;
        _newChallenge.challengeTime = 0;
    }

    public void CancelChallenge()
    {
        if (_newChallenge == null)
        {
            return;
        }

        _newChallenge = null;
    }

    /// <summary>
    /// Needs a draft from InitChallenge, because the coroutine calls DuplicateFor on it at the end.
    /// </summary>
    public void CreateChallenges(List<string> opponents, Action<List<ParseObject>, List<ParseObject>> onComplete)
    {
        StartCoroutine(CreateChallengesCoroutine(opponents, onComplete));
    }

    private IEnumerator CreateChallengesCoroutine(List<string> opponents, Action<List<ParseObject>, List<ParseObject>> onComplete)
    {
        var query = new ParseQuery<ParseObject>(BackendManager.USER_DATA_TABLE_KEY);
        // Fetches the user-data rows whose ParseObjectId matches any of the requested ids.
        var task = query.WhereContainedIn("ParseObjectId", opponents).FindAsync();

        while (!task.IsCompleted)
        {
            yield return null;
        }

        if (task.IsFaulted || task.IsCanceled)
        {
            Debug.LogError("Error getting opponents id's");
            // On failure onComplete is never called, so the caller gets no result at all.
            yield break;
        }

        var receivedOpponents = task.Result.ToList();
        var missingOpponents = new List<ParseObject>();

        // Ids the query did not return still get an entry: each one gets a new PFTableUserData
        // wrapper, added after the rows that were found. For example, ids [a, b, c] with only a
        // and c found give [a, c, b].
        foreach (var o in opponents)
        {
            var p = receivedOpponents.Find((d) => d.HasSameId(o));
            if (p == null)
            {
                missingOpponents.Add(new PFTableUserData(o).BaseObject);
            }
        }

        if (missingOpponents.Count > 0)
        {
            receivedOpponents.AddRange(missingOpponents);
        }

        // Hands over one copy of the draft per opponent together with the matching opponent list.
        onComplete(_newChallenge.DuplicateFor(receivedOpponents), receivedOpponents);
    }

    public IEnumerator SaveChallenge()
    {
        if (_newChallenge == null)
        {
            Debug.LogWarning(name + ": Trying to save null object to parse");
            yield break;
        }

        // Status and timestamp are set on the draft before SaveAsync, so they are stored with it.
        _newChallenge.status = Challenge.ChallengeStatus.StandBy;
        _newChallenge.statusUpdateDateTime = ParseUserData.Now();
        // The local reference makes the push below target the object that was saved, even if the
        // draft field is replaced while the save is pending.
        var challenge = _newChallenge;
        Task t = challenge.SaveAsync();
        while (!t.IsCompleted)
        {
            yield return null;
        }
        if (t.IsFaulted || t.IsCanceled)
        {
            Debug.LogError("Error saving new challenge");
            yield break;
        }

        OnSaveComplete(t);
        
        string title = "push_new_challenge";
        string message = "push_new_challenge_opponent";
        Singleton<ChallengeController>.Instance
            .SendPushToChallengeOpponent(challenge, title, message, 10, "NewChallenge_" + challenge.ObjectId);
    }

    private void OnSaveComplete(Task arg)
    {
    }

    public void SetChallengeParams(ChallengePreset challenge)
    {
        _newChallenge.challengePresetId = challenge.Id;

        _newChallenge.coinsPrice = challenge.CoinsPrice;
        _newChallenge.coinsReward = challenge.CoinsReward;

        _newChallenge.livesDamage = challenge.LivesDamage;
        _newChallenge.vehicleDamageSeconds = challenge.VehicleDamageSeconds;

        _newChallenge.hintsReward = challenge.HintsReward;

        _newChallenge.donutsReward = challenge.DonutsReward;
        _newChallenge.avoidDonutsPrice = challenge.AvoidDonutsPrice;
        _newChallenge.recoveryDonutsPrice = challenge.RecoveryDonutsPrice;

        _newChallenge.secondsPerQuestion = challenge.SecondsPerQuestion;
        _newChallenge.secondsPerLevel = challenge.SecondsPerLevel;
        _newChallenge.levelsToBeat = challenge.LevelsToBeat;
    }

    public void SetOpponentParam(ParseObject targetPlayer, bool friendsChallnge)
    {
        _newChallenge.friends = friendsChallnge;
        _newChallenge.opponent = targetPlayer;
    }

    /// <summary>
    /// Replaces the draft with a duplicate of itself; a draft must already exist.
    /// </summary>
    public void CopyCurrentChallenge()
    {
        _newChallenge = _newChallenge.Duplicate();
    }
}
