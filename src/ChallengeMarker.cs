/*
 * Drives a map marker for one challenge, showing a missile picture, the challenger's picture and a
 * status badge with a countdown. Init binds the challenge and makes the marker's buttons clickable
 * only for the player's own challenge. The Show methods then move the marker between hidden,
 * standby, active and explosion states: each one clears or fires a missile animator trigger and
 * places the marker over a level cell or over an aircraft's flying image. Update refreshes the
 * countdown only while the marker is active. OnExplosion forwards to DoOnExplosion, and
 * OnExplosionEnd hides the marker and destroys it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeMarker : MonoBehaviour
{
    /// <summary>
    /// Update reads only Active; the other values just record which Show method ran last.
    /// </summary>
    private enum MarkerState
    {
        Hidden,
        StandBy,
        Active,
        Explosion
    }

    public GameObject Root;
    public Image MissilePicture;
    public Image ChallengerPicture;
    public Image StatusBackground;
    public Text StatusText;
    public TextDuplicator Status;
    public Color32 StatusNormalBackgroundColor;
    public Color32 StatusEndingBackgroundColor;
    public Color32 StatusNormalTextColor;
    public Color32 StatusEndingTextColor;
    public Animator MissileAnimator;

    private bool _isMyChallenge;
    private Challenge _challenge;
    /// <summary>
    /// Countdown end for the player's own challenge; only the timed ShowActive overload sets it.
    /// </summary>
    private DateTime _timerEnd;
    private MarkerState _state;

    /// <summary>
    /// Optional callback raised by OnExplosion; when it is null, nothing happens.
    /// </summary>
    public Action DoOnExplosion;

    public void Init(Challenge challenge, Sprite missileSprite, Sprite challengerSprite, bool isMyChallenge)
    {
        ChallengerPicture.sprite = challengerSprite;
        MissilePicture.sprite = missileSprite;
        _isMyChallenge = isMyChallenge;
        _challenge = challenge;

        // Clears a MissileFall trigger that was set but not yet consumed, so the marker does not
        // start with a fall.
        MissileAnimator.ResetTrigger("MissileFall");

        var button = GetComponentsInChildren<Button>();
        foreach (var b in button)
        {
            b.interactable = _isMyChallenge;
        }
    }

    public void ShowStandBy(Cell levelCell, CarLogic carScript)
    {
        _state = MarkerState.StandBy;
        Root.SetActive(true);
        MissileAnimator.ResetTrigger("MissileFall");
        Status.gameObject.SetActive(true);
        // Standby shows this fixed text, because Update writes the countdown text only in the
        // Active state.
        Status.text = "STANDBY";
        StatusText.color = StatusNormalTextColor;
        StatusBackground.color = StatusNormalBackgroundColor;
        SetMarkerPosition(levelCell, carScript);
    }

    public void ShowActive(Cell levelCell, CarLogic carScript)
    {
        _state = MarkerState.Active;
        Root.SetActive(true);
        MissileAnimator.ResetTrigger("MissileFall");
        Status.gameObject.SetActive(true);
        StatusText.color = StatusNormalTextColor;
        StatusBackground.color = StatusNormalBackgroundColor;
        SetMarkerPosition(levelCell, carScript);
    }

    /// <summary>
    /// Uses the Active state so Update keeps computing the countdown, but the status badge stays
    /// hidden.
    /// </summary>
    public void ShowPending(Cell levelCell, CarLogic carScript)
    {
        _state = MarkerState.Active;
        Root.SetActive(true);
        MissileAnimator.ResetTrigger("MissileFall");
        Status.gameObject.SetActive(false);
        StatusText.color = StatusNormalTextColor;
        StatusBackground.color = StatusNormalBackgroundColor;

        SetMarkerPosition(levelCell, carScript);
    }

    /// <summary>
    /// The plain overload leaves _timerEnd unchanged, so the new end is set afterwards;
    /// own-challenge countdowns read it on the next Update.
    /// </summary>
    public void ShowActive(Cell levelCell, CarLogic carScript, DateTime timerEnd)
    {
        ShowActive(levelCell, carScript);
        _timerEnd = timerEnd;
    }

    public void ShowHidden()
    {
        _state = MarkerState.Hidden;
        Root.SetActive(false);
        Status.gameObject.SetActive(false);
        MissileAnimator.ResetTrigger("MissileFall");
    }

    public void ShowExplosion()
    {
        _state = MarkerState.Explosion;
        Root.SetActive(true);
        Status.gameObject.SetActive(false);
        MissileAnimator.SetTrigger("MissileFall");
    }

    /// <summary>
    /// Same as ShowExplosion, but fires the MissileFallNoExplosion trigger instead of MissileFall.
    /// </summary>
    public void ShowFallNoExplosion()
    {
        _state = MarkerState.Explosion;
        Root.SetActive(true);
        Status.gameObject.SetActive(false);
        MissileAnimator.SetTrigger("MissileFallNoExplosion");
    }

    public void SetMarkerPosition(Cell levelCell, CarLogic carScript)
    {
        // Aircraft are drawn at their flying image rather than at their cell, so the marker
        // follows that image. A null car falls back to the cell.
        if (carScript != null && carScript.IsAircraft)
        {
            transform.position = (carScript.FlyImage).transform.position;
        }
        else
        {
            transform.position = levelCell.transform.position;
        }
    }

    private void Update()
    {
        if (_state == MarkerState.Active)
        {
            // The value -1 means there is no time to show. It stays -1 for an own challenge whose
            // end has passed, and for another player's challenge when no challenge is active;
            // Update then returns without changing the text or colours.
            int leftTimeInSeconds = -1;
            TimeSpan timeSpan = new TimeSpan();

            if (_isMyChallenge)
            {
                if (_timerEnd > ParseUserData.Now())
                {
                    timeSpan = _timerEnd - ParseUserData.Now();
                    leftTimeInSeconds = (int)timeSpan.TotalSeconds;

                    if (leftTimeInSeconds < 0)
                    {
                        Status.text = "00:00";
                    }
                    else
                    {
                        Status.text = string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
                    }
                }
            }
            else if (Singleton<ChallengeController>.Instance.IsChallengeActive)
            {
                // Markers for other players show the shared challenge timer instead, truncated to
                // whole seconds: 75.8 becomes 75, shown as 01:15.
                leftTimeInSeconds = (int)Singleton<ChallengeController>.Instance.Manager.ChallengeTimer;
                timeSpan = new TimeSpan(0, 0, leftTimeInSeconds);
            }

            if (leftTimeInSeconds < 0)
            {
                return;
            }

            Status.text = string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);

            // The last ten seconds, including zero, switch the badge to the ending colours; any
            // other time restores the normal ones.
            if (leftTimeInSeconds <= 10)
            {
                StatusBackground.color = StatusEndingBackgroundColor;
                StatusText.color = StatusEndingTextColor;
            }
            else
            {
                StatusText.color = StatusNormalTextColor;
                StatusBackground.color = StatusNormalBackgroundColor;
            }
        }
    }

    public void OnExplosion()
    {
        if (DoOnExplosion != null)
        {
            DoOnExplosion();
        }
    }

    public void OnExplosionEnd()
    {
        ShowHidden();
        // The whole object is destroyed, so this marker cannot be shown again.
        Destroy(gameObject);
    }

    /// <summary>
    /// On the player's own marker this asks to cancel the challenge; on any other marker it opens
    /// the new-challenge popup.
    /// </summary>
    public void OnPressed()
    {
        if (_isMyChallenge)
        {
            Singleton<ChallengeController>.Instance.ExistingChallengeCancelAttempt(_challenge);
        }
        else
        {
            Singleton<ChallengeController>.Instance.OnChallengeNewPopup();
        }
    }

    public void ExplosionSound()
    {
        SoundManager.PlaySound(SoundClip.Explosion, false, false, 1f);
    }
}
