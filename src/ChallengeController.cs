using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Localization;
using Parse;
using UnityEngine;

/// <summary>
/// The challenge feature on screen: markers on the map's level cells, the gameplay timer, the
/// new-challenge popup, notices and the pushes to the other player.
/// </summary>
public class ChallengeController : Singleton<ChallengeController>
{
    public ChallengeManager Manager;
    public ChallengesList Challenges;
    public PopupManager Popups;
    public MapLogic Map;
    public ChallengeMarker MarkerPrefab;
    public GameplayChallengeTimer Timer;
    public GameObject NewChallengePopup;
    public LocalizedText NewChallengeText;
    public LocalizedText Notice;

    public float NoticeTime = 2f;
    public float ShowTime = 0.5f;
    public float FallTime = 1f;
    public float ExplosionTime = 1f;

    /// <summary>
    /// True while the incoming challenge's countdown runs.
    /// </summary>
    public bool IsChallengeActive
    {
        get
        {
            return Manager.ActiveChallenge != null && Manager.ActiveChallenge.status == Challenge.ChallengeStatus.Active && Manager.ChallengeTimer > 0f;
        }
    }

    public bool IsChallengeStandBy
    {
        get { return Manager.ActiveChallenge != null && Manager.ActiveChallenge.status == Challenge.ChallengeStatus.StandBy; }
    }

    #region Markers

    public List<int> ShowMyPendingChallenges(List<Challenge> challenges, List<int> exceptLevels)
    {
        return ShowMine(challenges, exceptLevels, (marker, cell, car, c) => marker.ShowPending(cell, car));
    }

    public List<int> ShowMyActiveChallenges(List<Challenge> challenges, List<int> exceptLevels)
    {
        return ShowMine(challenges, exceptLevels, (marker, cell, car, c) => marker.ShowActive(cell, car,
            c.statusUpdateDateTime.AddSeconds(c.challengeTime).AddSeconds(c.ServerLocalTimeDifference.TotalSeconds)));
    }

    public List<int> ShowMyChallenges(List<Challenge> challenges, List<int> exceptLevels)
    {
        return ShowMine(challenges, exceptLevels, (marker, cell, car, c) => marker.ShowStandBy(cell, car));
    }

    /// <summary>
    /// Each marker goes on the opponent's level (the start level once the challenge runs or was
    /// beaten), or on the next level up that no other marker holds.
    /// </summary>
    private List<int> ShowMine(List<Challenge> challenges, List<int> exceptLevels, Action<ChallengeMarker, Cell, CarLogic, Challenge> show)
    {
        foreach (Challenge c in challenges)
        {
            int level = c.status == Challenge.ChallengeStatus.Active || c.status == Challenge.ChallengeStatus.OpponentSuccess
                ? c.startLevel
                : ParseManager.user.GetData<int>(c.opponent, "gameplayLevel");
            while (exceptLevels.Contains(level))
            {
                level++;
            }
            exceptLevels.Add(level);
            show(MarkerFor(c, true), CellFor(level), Singleton<MapLocationManager>.Instance.GetCarLogicForUser(c.opponent.ObjectId), c);
        }
        return exceptLevels;
    }

    /// <summary>
    /// The incoming challenge's marker stands on the player's level, or on its start level once it
    /// runs, when the timer shows too.
    /// </summary>
    public void ShowActiveChallenge(bool animate)
    {
        Challenge challenge = Manager.ActiveChallenge;
        ChallengeMarker marker = MarkerFor(challenge, false);
        CarLogic car = Singleton<MapLocationManager>.Instance.GetCarLogicForUser(ParseManager.user.userData.ObjectId);

        if (challenge.status == Challenge.ChallengeStatus.Active)
        {
            marker.ShowActive(CellFor(challenge.startLevel), car);
            Timer.gameObject.SetActive(true);
            Timer.Show(challenge);
        }
        else
        {
            marker.ShowStandBy(CellFor(ParseManager.user.GetData<int>("gameplayLevel")), car);
        }

        if (animate)
        {
            marker.transform.localScale = Vector3.zero;
            marker.transform.DOScale(Vector3.one, ShowTime).SetEase(Ease.OutBack);
        }
    }

    private ChallengeMarker MarkerFor(Challenge challenge, bool isMyChallenge)
    {
        if (challenge.AssociatedChallengeMarker == null)
        {
            ChallengeMarker marker = Instantiate(MarkerPrefab);
            marker.transform.SetParent(Map.transform);
            marker.gameObject.SetActive(true);
            // No avatars ship with the project: the marker keeps the picture of its prefab.
            marker.Init(challenge, Challenges.TryGetById(challenge.challengePresetId, challenge.coinsReward).Picture, marker.ChallengerPicture.sprite, isMyChallenge);
            challenge.AssociatedChallengeMarker = marker;
        }
        return challenge.AssociatedChallengeMarker;
    }

    /// <summary>
    /// Levels past the last cell use the last cell.
    /// </summary>
    private Cell CellFor(int level)
    {
        return Map.cells[Math.Max(0, Math.Min(level, Map.cells.Length - 1))];
    }

    /// <summary>
    /// After delay the marker falls at the level, exploding on a failure; onComplete runs when the
    /// missile lands, and the marker is gone once the explosion ends. The animation events of the
    /// fall are raised here at their times. The map's cars have no glow, damage or recovery display,
    /// so those arguments show nothing.
    /// </summary>
    public void PlayMissileExplosion(Challenge challenge, int level, CarLogic car, bool endgame, DateTime recoveryTime, string vehicleId, bool isError, bool glow, bool destroyIndicator, bool challengerSide, Action onComplete, float delay)
    {
        if (!challengerSide)
        {
            Timer.gameObject.SetActive(false);
        }
        StartCoroutine(MissileFall(MarkerFor(challenge, challengerSide), CellFor(level), car, isError, onComplete, delay));
    }

    private IEnumerator MissileFall(ChallengeMarker marker, Cell cell, CarLogic car, bool isError, Action onComplete, float delay)
    {
        yield return new WaitForSeconds(delay);
        marker.SetMarkerPosition(cell, car);
        marker.DoOnExplosion = onComplete;
        if (isError)
        {
            marker.ShowExplosion();
        }
        else
        {
            marker.ShowFallNoExplosion();
        }

        yield return new WaitForSeconds(FallTime);
        if (isError)
        {
            marker.ExplosionSound();
        }
        marker.OnExplosion();

        yield return new WaitForSeconds(ExplosionTime);
        marker.OnExplosionEnd();
    }

    #endregion

    #region Player actions

    /// <summary>
    /// Offers the incoming challenge: take it up or avoid the missile for donuts.
    /// </summary>
    public void OnChallengeNewPopup()
    {
        Challenge challenge = Manager.ActiveChallenge;
        if (challenge == null)
        {
            return;
        }
        NewChallengeText.ReplaceAndLocalize("new_challenge_desc", (challenge.CalculateChallengeLevel(Map.currentLevel) + 1).ToString());
        NewChallengePopup.SetActive(true);
    }

    public void OnNewChallengeAccepted()
    {
        NewChallengePopup.SetActive(false);
        Manager.StartActiveChallenge();
        ShowActiveChallenge(false);
    }

    public void OnNewChallengeAvoided()
    {
        if (!StoreController.SpendDonuts(Manager.ActiveChallenge.avoidDonutsPrice))
        {
            ShowNotice("challenge_avoid_no_donuts");
            return;
        }
        NewChallengePopup.SetActive(false);
        Manager.OnAvoidPurchase();
    }

    public void ExistingChallengeCancelAttempt(Challenge challenge)
    {
        Manager.CancelExistingChallenge(challenge);
    }

    public void ExistingChallengeCancelError()
    {
        ShowNotice("challenge_cancel_error");
    }

    public void TimeExpireSoon()
    {
        ShowNotice("challenge_expire_soon");
    }

    private void ShowNotice(string stringId)
    {
        Notice.text = stringId;
        Notice.gameObject.SetActive(true);
        CancelInvoke("HideNotice");
        Invoke("HideNotice", NoticeTime);
    }

    private void HideNotice()
    {
        Notice.gameObject.SetActive(false);
    }

    #endregion

    #region Pushes

    public void SendPushToChallengeOpponent(Challenge challenge, string title, string message, int seconds, string prefsKey)
    {
        SendPushTo(challenge.opponent, title, message, seconds, prefsKey);
    }

    public void SendPushToChallengeChallenger(Challenge challenge, string title, string message, int seconds, string prefsKey)
    {
        SendPushTo(challenge.challenger, title, message, seconds, prefsKey);
    }

    /// <summary>
    /// title and message are string ids. The push id is kept under prefsKey when one is given.
    /// </summary>
    private void SendPushTo(ParseObject player, string title, string message, int seconds, string prefsKey)
    {
        LocalizationManager localization = Singleton<LocalizationManager>.Instance;
        SendPushRequest.SendPushToUser(ParseManager.user.GetData<string>(player, "oneSignalId"),
            localization.GetLocalizedString(title), localization.GetLocalizedString(message), seconds, prefsKey);
    }

    #endregion
}
