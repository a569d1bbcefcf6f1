/*
 * Keeps the player's challenges in step with Parse Cloud Code and drives their timers and result
 * animations. Two coroutines poll the server every 7 seconds. One handles challenges sent to this
 * player and sorts them into a StandBy queue, a list of finished results and a single active slot.
 * The other handles challenges this player sent. Update counts down to ChallengeEndTime, and the
 * active challenge ends on passing its target level, on timer expiry or through the avoid
 * purchase. Finished results are shown one per second by ReleaseNotification, while shared flags
 * (_forMeLoaded, _myLoaded, _recording, _releasingChallenge) keep loading, recording and release
 * from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Parse;
using Events = RenreVia;
using Localization;

public class ChallengeManager : MonoBehaviour {
	/// <summary>
	/// Challenges sent to this player that are still in StandBy, sorted oldest status change first;
	/// SetNextActiveChallenge always takes the front entry.
	/// </summary>
	private List<Challenge> _challengesQueue = new List<Challenge>();
	/// <summary>
	/// Challenges with a result (OpponentFail or OpponentSuccess) waiting for their result
	/// animation; entries stay here after release with RecentlyReleased set, so the checks on this
	/// list filter that flag out.
	/// </summary>
	private List<Challenge> _pendingChallenges = new List<Challenge>();

	/// <summary>
	/// The one challenge the player currently faces: StandBy until StartActiveChallenge, then
	/// Active while the countdown runs.
	/// </summary>
	private Challenge _activeChallenge = null;

	/// <summary>
	/// Seconds left until _challengeEndTime as of the last frame; Update compares the new value
	/// against it to fire each threshold once, and it may be negative.
	/// </summary>
	private float _challengeTimer = 0f;
	/// <summary>
	/// DateTime.MinValue means no countdown; the remaining time is then hugely negative and Update
	/// fires nothing.
	/// </summary>
	private DateTime _challengeEndTime = DateTime.MinValue;

	/// <summary>
	/// Challenges this player sent, keyed by ObjectId; a reload replaces the instance but carries
	/// over its map marker.
	/// </summary>
	private Dictionary<string, Challenge> _myChallenges = new Dictionary<string, Challenge>();
	/// <summary>
	/// Opponent ids of pending results not yet released, rebuilt by UpdatePendingOpponents.
	/// </summary>
	public List<string> PendingOpponents = new List<string>();

	public Challenge ActiveChallenge { get { return _activeChallenge; } private set { _activeChallenge = value; } }

	/// <summary>
	/// True while at least one finished result still has to be shown.
	/// </summary>
	public bool IsPendingChallenges { get { return _pendingChallenges.Where( c=>!c.RecentlyReleased ).ToList().Count > 0; } }

	/// <summary>
	/// Clamped so callers never read a negative number of seconds.
	/// </summary>
	public float ChallengeTimer { get { return Mathf.Max( _challengeTimer, 0f ); } }
	protected DateTime ChallengeEndTime {
		get {
			return _challengeEndTime;
		}
		// Recomputing the timer here matters to Update: with an end time set 0.4 s ahead, the
		// timer becomes 0.4, so once the remaining time drops below 0 the expiry check fires
		// exactly once.
		set {
			_challengeEndTime = value;
			_challengeTimer = (float)( _challengeEndTime - ParseUserData.Now() ).TotalSeconds;
		}
	}

	/// <summary>
	/// While true, LoadMyChallengesCoroutine exits early and SetNextActiveChallenge activates
	/// nothing.
	/// </summary>
	public bool ReleasingChallenge { get { return _releasingChallenge || _pendingChallenges.Where( c=>!c.RecentlyReleased ).ToList().Count > 0; } }


	/// <summary>
	/// Each load flag is cleared when its coroutine starts and set again when it finishes or fails;
	/// IsLoading and the recording flow wait on both.
	/// </summary>
	private bool _forMeLoaded = false;
	private bool _myLoaded = false;
	/// <summary>
	/// Challengers reused from RandomPlayers whose data has not arrived yet; it is cleared on every
	/// Load and polled until all of them have data.
	/// </summary>
	private List<ParseObject> _objectsToWait = new List<ParseObject>();

	/// <summary>
	/// Set while the recording flow scrolls the map; it blocks loading my challenges, releasing
	/// results and the map location refresh.
	/// </summary>
	private bool _recording = false;
	/// <summary>
	/// Set when a result animation starts and cleared by FinishRelease.
	/// </summary>
	private bool _releasingChallenge = false;

	public bool IsLoading { get { return ( !_myLoaded || !_forMeLoaded ); } }


	void Start() {
		StartCoroutine( DelayedStart() );
	}


	/// <summary>
	/// Both loaders read friend data and the user's ObjectId, so polling starts only once those are
	/// loaded, checking once a second. After that, Load runs after 0.1 s and then every 7 s, and
	/// ReleaseNotification runs after 5 s and then every second.
	/// </summary>
	IEnumerator DelayedStart() {
		while ( VehicleDatabase.instance.areFriendsVehiclesLoaded == false || ParseManager.user.isDataLoaded == false ) {
			yield return new WaitForSeconds( 1f );
		}

		InvokeRepeating( "Load", 0.1f, 7f );
		Events.Event<Events.LevelPassed>.OnFireEvent += OnLevelPassed;

		InvokeRepeating( "ReleaseNotification", 5f, 1f );
	}


	/// <summary>
	/// Both coroutines run side by side and finish in either order; the wait list is cleared first
	/// so challengers from an earlier round are not waited on again.
	/// </summary>
	public void Load() {
		_objectsToWait.Clear();
		LoadNewChallenges();
		LoadMyChallenges();
	}


	//Load new challenges from last time
	public void LoadNewChallenges() {
		StartCoroutine( LoadNewChallengesCoroutine() );
	}

	/// <summary>
	/// Sends the ids of every challenge already held (queue, pending list and active slot) as one
	/// comma-separated string, for example "a,b,c", along with the player's id.
	/// </summary>
	public IEnumerator LoadNewChallengesCoroutine() {
		_forMeLoaded = false;

		List<string> alreadyExist = new List<string>();
		alreadyExist.AddRange( _challengesQueue.Select( c=>c.ObjectId ) );
		alreadyExist.AddRange( _pendingChallenges.Select( c=>c.ObjectId ) );
		if ( ActiveChallenge != null )
			alreadyExist.Add( ActiveChallenge.ObjectId );
		string existingChallenges = string.Join( ",", alreadyExist.ToArray() );

		Task<Dictionary<string, System.Object>> loadTask = ParseCloud.CallFunctionAsync<Dictionary<string, System.Object>> (
			"getNewChallenges", new Dictionary<string, System.Object> {
			{ "existingChallenges", existingChallenges },
			{ "playerId", ParseManager.user.userData.ObjectId }
		} );
		// The task is polled once per frame because a coroutine cannot await it.
		while ( !loadTask.IsCompleted ) {
			yield return null;
		}

		// Failure and empty replies still call OnForMeLoaded, so _forMeLoaded becomes true and the
		// queue can still advance.
		if ( loadTask.IsFaulted || loadTask.IsCanceled ) {
			Debug.LogError (loadTask.Exception);
			OnForMeLoaded();
			yield break;
		}
		if ( loadTask.Result.Count <= 0 || !loadTask.Result.ContainsKey( "result" ) ) {
			OnForMeLoaded();
			yield break;
		}

		List<Challenge> challenges = ( (List<System.Object>)loadTask.Result["result"] ).Select( d=>(Challenge)d ).ToList();

		DateTime queryServerTime = (DateTime)loadTask.Result["lastRequestDateTime"];
		// Offset of the local clock from server time at this request; it is later added to
		// server-stamped times. If the local clock runs 5 s ahead of the server, the offset is +5
		// s.
		TimeSpan serverLocalTimeDifference = ParseUserData.Now() - queryServerTime;

		if ( challenges.Count <= 0 ) {
			OnForMeLoaded();
			yield break;
		}
		string objectId = string.Empty;
		ParseObject[] friendsData = Singleton<Ranks>.Instance.GetLastFriendsData();
		List<ParseObject> randoms = Singleton<VehicleDatabase>.Instance.RandomPlayers;

		int taskCounter = 0;
		List<ParseObject> toFetchAvatar = new List<ParseObject>();
		// Each challenger is replaced by the cached object for that player: friends first, then
		// random players. An unknown challenger is added to RandomPlayers, fetched, and later gets
		// its avatar loaded.
		foreach ( Challenge challenge in challenges ) {
			challenge.ServerLocalTimeDifference = serverLocalTimeDifference;
			challenge.lastRequestDateTime = queryServerTime;
			// This call returns challenges aimed at the current user, so the user is set as the
			// opponent on each one.
			challenge.opponent = ParseManager.user.userData;

			objectId = challenge.challenger.ObjectId;
			if ( friendsData.Count( d=>d.ObjectId == objectId ) > 0 ) {
				challenge.challenger = friendsData.First( d=>d.ObjectId == objectId );
			} else if ( randoms.Count( d=>d.ObjectId == objectId ) > 0 ) {
				challenge.challenger = randoms.First( d=>d.ObjectId == objectId );
				// A known random player without data is waited on instead of being fetched a
				// second time.
				if ( !challenge.challenger.IsDataAvailable && !_objectsToWait.Contains( challenge.challenger ) ) {
					_objectsToWait.Add( challenge.challenger );
				}
			} else {
				taskCounter++;
				Singleton<VehicleDatabase>.Instance.RandomPlayers.Add( challenge.challenger );
				toFetchAvatar.Add( challenge.challenger );
				// The counter is decremented inside a task continuation, which runs on the main
				// thread as the coroutine below that polls it does.
				challenge.challenger.FetchAsync().ContinueWith( (t)=>{
					taskCounter--;
				}, TaskScheduler.FromCurrentSynchronizationContext() );
			}
		}
		// The continuation runs whether a fetch succeeds or fails, so this wait ends once every
		// fetch has completed.
		while ( taskCounter > 0 ) {
			yield return null;
		}

		// Checks once per frame until every object in _objectsToWait has data; there is no
		// timeout.
		bool allFetched = false;
		while ( allFetched == false ) {
			allFetched = true;
			foreach ( ParseObject obj in _objectsToWait ) {
				if ( !obj.IsDataAvailable ) {
					allFetched = false;
				}
			}
			yield return null;
		}

		taskCounter = 0;
		// Avatar loads run in parallel, and each one decrements the counter from its callback.
		foreach ( ParseObject o in toFetchAvatar ) {
			taskCounter++;
			StartCoroutine( Singleton<VehicleDatabase>.Instance.GetRandomUserAvatar( o, ()=>{
				taskCounter--;
			} ) );
		}
		while ( taskCounter > 0 ) {
			yield return null;
		}

		// The map is refreshed only if the other load has also finished and no recording is in
		// progress.
		if ( _myLoaded && !_recording ) {
			MapLocationManager mlm = FindObjectOfType<MapLocationManager>();
			if ( mlm != null ) {
				mlm.UpdateFriendsLocations();
			}
		}

		// Sorts by status. StandBy goes to the queue. Results go to the pending list unless the
		// same instance or the same id is already there. An Active challenge is restored only into
		// an empty slot. Expired and Canceled challenges are collected for release.
		List<Challenge> canceledOrExpired = new List<Challenge>();
		foreach ( Challenge c in challenges ) {
			if ( c.status == Challenge.ChallengeStatus.StandBy ) {
				if ( !_challengesQueue.Contains( c ) ) {
					_challengesQueue.Add( c );
				}
			} else if ( c.status == Challenge.ChallengeStatus.OpponentFail || c.status == Challenge.ChallengeStatus.OpponentSuccess ) {
				if ( !_pendingChallenges.Contains( c ) && _pendingChallenges.Where( p=>p.HasSameId( c ) ).ToList().Count <= 0 ) {
					_pendingChallenges.Add( c );
				}
			} else if ( c.status == Challenge.ChallengeStatus.Active ) {
				if ( ActiveChallenge == null ) {
					ResetChallenge( c );
				} else if ( ActiveChallenge.ObjectId != c.ObjectId ) {
					Debug.LogWarning( "ChallengeManager: There is more than 1 active challenge to restore. That shouldn't happen normally." );
				}
			} else if ( c.status == Challenge.ChallengeStatus.Expired || c.status == Challenge.ChallengeStatus.Canceled ) {
				canceledOrExpired.Add( c );
			}
		}

		// Oldest status change first, so the longest-waiting challenge is activated and released
		// first.
		_challengesQueue.Sort( (a, b)=>a.statusUpdateDateTime.CompareTo( b.statusUpdateDateTime ) );
		_pendingChallenges.Sort( (a, b)=>a.statusUpdateDateTime.CompareTo( b.statusUpdateDateTime ) );

		ReleaseCancledOrExpired( canceledOrExpired );

		OnForMeLoaded();
	}


	//Release challenges, that were waiting for me to see
	void ReleaseCancledOrExpired( List<Challenge> canceledOrExpired ) {
		List<Challenge> challegesToRemove = new List<Challenge>();
		foreach ( Challenge c in canceledOrExpired ) {
			challegesToRemove.AddRange( _challengesQueue.Where( r=>r.HasSameId( c ) ) );
			// A challenge standing by on the map is released as a queued one is.
			if ( ActiveChallenge != null && ActiveChallenge.status == Challenge.ChallengeStatus.StandBy && ActiveChallenge.HasSameId( c ) ) {
				challegesToRemove.Add( ActiveChallenge );
				ActiveChallenge = null;
			}
			c.opponentNotified = true;
		}
		for ( int i = 0; i < challegesToRemove.Count; i++ ) {
			// Queued challenges have no marker yet.
			if ( challegesToRemove[i].AssociatedChallengeMarker != null ) {
				Destroy( challegesToRemove[i].AssociatedChallengeMarker.gameObject );
			}
			challegesToRemove[i].AssociatedChallengeMarker = null;
			_challengesQueue.Remove( challegesToRemove[i] );
		}

		ParseObject.SaveAllAsync( canceledOrExpired );
	}


	/// <summary>
	/// Fills the active slot from the queue if it is empty, so each round of loading can present
	/// the next challenge.
	/// </summary>
	public void OnForMeLoaded() {
		_forMeLoaded = true;

		if ( ActiveChallenge == null )
			SetNextActiveChallenge();
	}


	//Load my challenges, loop
	public void LoadMyChallenges() {
		StartCoroutine( LoadMyChallengesCoroutine() );
	}

	/// <summary>
	/// Does nothing while a result is being released or the recording flow runs. Each held
	/// challenge is sent as its ObjectId and stored status string joined by a colon, with entries
	/// joined by commas.
	/// </summary>
	public IEnumerator LoadMyChallengesCoroutine() {
		if ( ReleasingChallenge ) {
			yield break;
		}
		if ( _recording ) {
			yield break;
		}

		_myLoaded = false;

		List<string> existing = new List<string>();
		foreach ( KeyValuePair<string, Challenge> kvp in _myChallenges ) {
			existing.Add( kvp.Value.ObjectId + ":" + kvp.Value.Get<string>( "status" ) );
		}
		string existingStr = string.Join( ",", existing.ToArray() );

		Task<IDictionary<string, System.Object>> task = ParseCloud.CallFunctionAsync<IDictionary<string, System.Object>>(
			"getMyChallenges", new Dictionary<string, System.Object> {
			{ "playerId", ParseManager.user.userData.ObjectId },
			{ "existing", existingStr }
		} );
		while ( !task.IsCompleted ) {
			yield return null;
		}

		if ( task.IsFaulted || task.IsCanceled ) {
			Debug.LogError( task.Exception );

			// Failures still mark this load finished so IsLoading can clear.
			_myLoaded = true;
			yield break;
		}
		if ( task.Result.Count <= 0 || !task.Result.ContainsKey( "result" ) ) {
			_myLoaded = true;
			yield break;
		}

		List<Challenge> challenges = ( (List<System.Object>)task.Result["result"] ).Select( d=>(Challenge)d ).ToList();

		DateTime queryServerTime = (DateTime)task.Result["lastRequestDateTime"];
		TimeSpan serverLocalTimeDifference = ParseUserData.Now() - queryServerTime;

		if ( challenges.Count <= 0 ) {
			_myLoaded = true;
			yield break;
		}

		//Fetch all opponents
		int counter = 0;
		// Fetches only the opponents that have no data; the counter is decremented on the main
		// thread, where this coroutine polls it.
		foreach ( Challenge challenge in challenges ) {
			if ( challenge.opponent.IsDataAvailable ) {
				continue;
			}
			counter++;
			challenge.opponent.FetchAsync().ContinueWith( (t)=>{
				counter--;
			}, TaskScheduler.FromCurrentSynchronizationContext() );
		}
		while ( counter > 0 ) {
			yield return null;
		}

		string objectId = string.Empty;
		ParseObject[] friendsData = Singleton<VehicleDatabase>.Instance.GetDataForFriends();
		List<ParseObject> randoms = Singleton<VehicleDatabase>.Instance.RandomPlayers;

		int taskCounter = 0;
		bool found = false;
		List<ParseObject> objectsToWait = new List<ParseObject>();
		List<ParseObject> toFetchAvatar = new List<ParseObject>();
		foreach ( Challenge challenge in challenges ) {
			challenge.ServerLocalTimeDifference = serverLocalTimeDifference;
			challenge.lastRequestDateTime = queryServerTime;
			// The current user sent every challenge this call returns, so the user is set as the
			// challenger.
			challenge.challenger = ParseManager.user.userData;

			objectId = challenge.opponent.ObjectId;

			found = false;
			// An opponent whose fetch brought no data is skipped here, and the status filters
			// below leave out its pending and active challenges.
			if ( !challenge.opponent.IsDataAvailable )
				continue;
			// Assigning into frds changes only this local list; the cache itself is updated
			// through UpdateDataForFriend, keyed by the Facebook id read from the fetched
			// opponent.
			List<ParseObject> frds = friendsData.Where( d=>d.ObjectId == objectId ).ToList();
			for ( int i = 0; i < frds.Count; i++ ) {
				frds[i] = challenge.opponent;
				string friendFbId = ParseManager.user.GetData<string>( frds[i], "playerFacebookId" );
				Singleton<VehicleDatabase>.Instance.UpdateDataForFriend( friendFbId, challenge.opponent );
				found = true;
			}
			List<ParseObject> rdms = randoms.Where( d=>d.ObjectId == objectId ).ToList();
			for ( int i = 0; i < rdms.Count; i++ ) {
				rdms[i] = challenge.opponent;
				Singleton<VehicleDatabase>.Instance.UpdateDataForRandom( objectId, challenge.opponent );
				found = true;
			}
			if ( found ) {
				continue;
			}

			// Opponents who are neither friends nor known random players are added as random
			// players and get their avatar loaded.
			Singleton<VehicleDatabase>.Instance.RandomPlayers.Add( challenge.opponent );
			toFetchAvatar.Add( challenge.opponent );
		}

		bool allFetched = false;
		while ( allFetched == false ) {
			allFetched = true;
			foreach ( ParseObject obj in objectsToWait ) {
				if ( !obj.IsDataAvailable ) {
					allFetched = false;
				}
			}
			yield return null;
		}

		taskCounter = 0;
		foreach ( ParseObject o in toFetchAvatar ) {
			taskCounter++;
			StartCoroutine( Singleton<VehicleDatabase>.Instance.GetRandomUserAvatar( o, ()=>{
				taskCounter--;
			} ) );
		}
		while ( taskCounter > 0 ) {
			yield return null;
		}

		// Keeping the old marker lets the map go on using the marker already placed for this
		// challenge.
		foreach ( Challenge c in challenges ) {
			if ( !_myChallenges.ContainsKey( c.ObjectId ) ) {
				_myChallenges.Add( c.ObjectId, c );
			} else {
				c.AssociatedChallengeMarker = _myChallenges[c.ObjectId].AssociatedChallengeMarker;
				_myChallenges[c.ObjectId] = c;
			}
		}

		Dictionary<string, Challenge>.ValueCollection myChallenges = _myChallenges.Values;
		// Buckets my challenges by status; pending and active ones are shown only when the
		// opponent's data is available.
		List<Challenge> pending = myChallenges.Where( c=>( c.status == Challenge.ChallengeStatus.OpponentFail || c.status == Challenge.ChallengeStatus.OpponentSuccess ) && c.opponent.IsDataAvailable ).ToList();
		List<Challenge> active = myChallenges.Where( c=>c.status == Challenge.ChallengeStatus.Active && c.opponent.IsDataAvailable ).ToList();
		List<Challenge> standBy = myChallenges.Where( c=>c.status == Challenge.ChallengeStatus.StandBy && c.IsDataAvailable ).ToList();
		List<Challenge> expired = myChallenges.Where( c=>c.status == Challenge.ChallengeStatus.Expired ).ToList();
		List<Challenge> canceled = myChallenges.Where( c=>c.status == Challenge.ChallengeStatus.Canceled && c.IsDataAvailable ).ToList();

		// Levels already taken on the map: for a StandBy active challenge the player's
		// gameplayLevel, otherwise its startLevel. Each Show call takes this list and returns a
		// new one, passed on in order: pending, then active, then standby.
		List<int> exceptLevels = new List<int>();
		if ( ActiveChallenge != null ) {
			if ( ActiveChallenge.status == Challenge.ChallengeStatus.StandBy ) {
				exceptLevels.Add( ParseManager.user.GetData<int>( "gameplayLevel" ) );
			} else {
				exceptLevels.Add( ActiveChallenge.startLevel );
			}
		}
		exceptLevels = Singleton<ChallengeController>.Instance.ShowMyPendingChallenges( pending, exceptLevels );
		exceptLevels = Singleton<ChallengeController>.Instance.ShowMyActiveChallenges( active, exceptLevels );
		exceptLevels = Singleton<ChallengeController>.Instance.ShowMyChallenges( standBy, exceptLevels );
		ReleaseExpired( expired );
		ReleaseCanceled( canceled );

		// Adds only results whose id is not already pending.
		List<string> existingPending = _pendingChallenges.Select( c=>c.ObjectId ).ToList();
		foreach ( Challenge c in pending ) {
			if ( existingPending.Contains( c.ObjectId ) )
				continue;
			_pendingChallenges.Add( c );
		}
		UpdatePendingOpponents();

		// Recording flow: it runs when the first unreleased result was sent by this player,
		// recording is supported and idle, and a popup may be released. It then waits for both
		// loads, scrolls the map to the opponent, and starts recording in the scroll callback.
		_recording = false;
		if ( _pendingChallenges.FirstOrDefault() != null &&
		     IsPendingChallenges ) {
			Challenge ch = _pendingChallenges.FirstOrDefault( c=>!c.RecentlyReleased );
			if ( ch != null && ch.challenger.ObjectId == ParseManager.user.userData.ObjectId ) {
				if ( ch.status == Challenge.ChallengeStatus.OpponentSuccess || ch.status == Challenge.ChallengeStatus.OpponentFail ) {
					if ( Everyplay.IsRecordingSupported() && !Everyplay.IsRecording() && Singleton<ChallengeController>.Instance.Popups.CanReleaseChallenge() ) {
						// Set early because the wait below needs this flag, and only this
						// coroutine sets it.
						_myLoaded = true;
						_recording = true;
						while ( !_myLoaded || !_forMeLoaded ) {
							yield return null;
						}

						Singleton<MapScroller>.Instance.ScrollToFriend( ch.opponent.ObjectId, ()=>{
							Everyplay.StartRecording();

							MapLocationManager _mlm = FindObjectOfType<MapLocationManager>();
							if ( _mlm != null ) {
								_mlm.UpdateFriendsLocations();
							}

							_recording = false;
						} );
					}
				}
			}
		}

		_myLoaded = true;

		if ( _myLoaded && _forMeLoaded && !_recording ) {
			MapLocationManager mlm = FindObjectOfType<MapLocationManager>();
			if ( mlm != null ) {
				mlm.UpdateFriendsLocations();
			}
		}
	}

	public void UpdatePendingOpponents() {
		// Only results not yet released count, so an opponent drops out of this list as soon as
		// its result starts animating.
		PendingOpponents = _pendingChallenges.Where( p=> !p.RecentlyReleased ).Select( p=> p.opponent.ObjectId ).ToList();
	}

	/// <summary>
	/// Orders Active after every other status and treats all other pairs as equal: (Active,
	/// StandBy) gives 1, (StandBy, Expired) gives 0.
	/// </summary>
	int CompareStatuses( Challenge.ChallengeStatus status1, Challenge.ChallengeStatus status2 ) {
		if ( status1 == status2 ) return 0;
		if ( status1 == Challenge.ChallengeStatus.Active ) {
			return 1;
		}
		if ( status2 == Challenge.ChallengeStatus.Active ) {
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Removes expired challenges the player sent, destroys their markers, marks
	/// challengerNotified, and saves them in one batch without waiting.
	/// </summary>
	void ReleaseExpired( List<Challenge> expired ) {
		foreach ( Challenge c in expired ) {
			if ( c.AssociatedChallengeMarker != null ) {
				Destroy( c.AssociatedChallengeMarker.gameObject );
			}
			_myChallenges.Remove( c.ObjectId );
			c.challengerNotified = true;
		}

		ParseObject.SaveAllAsync( expired );
	}

	/// <summary>
	/// Like ReleaseExpired, but it also cancels the push whose id was stored under "NewChallenge_"
	/// plus the challenge id (an empty id if none), and returns coinsPrice to the player as pending
	/// coins.
	/// </summary>
	void ReleaseCanceled( List<Challenge> canceled ) {
		string pushId = string.Empty;
		foreach ( Challenge c in canceled ) {
			pushId = PlayerPrefs.GetString( "NewChallenge_" + c.ObjectId, string.Empty );
			SendPushRequest.CancelPush( pushId );

			StoreController.GiveCoinsPending( c.coinsPrice, false );

			if ( c.AssociatedChallengeMarker != null ) {
				Destroy( c.AssociatedChallengeMarker.gameObject );
			}
			_myChallenges.Remove( c.ObjectId );
			c.challengerNotified = true;
		}

		ParseObject.SaveAllAsync( canceled );
	}


	/// <summary>
	/// Returns whenever a challenge is already active. Otherwise the end time is the status update
	/// time plus challengeTime plus the clock offset: 120 s and +5 s give 125 s after the server
	/// stamp. If that time has passed, it is set 0.4 s ahead without animation, so Update expires
	/// it almost at once.
	/// </summary>
	void ResetChallenge( Challenge challenge ) {
		if ( ActiveChallenge != null || ( ActiveChallenge != null && ( ActiveChallenge.ObjectId == challenge.ObjectId || ActiveChallenge == challenge ) ) ) {
			return;
		}

		ActiveChallenge = challenge;
		ActiveChallenge.challengeTime = CalcChallengeTime( ActiveChallenge );
		ActiveChallenge.targetLevel = CalcChallengeLevel( ActiveChallenge );
		ChallengeEndTime = ActiveChallenge.statusUpdateDateTime.AddSeconds( ActiveChallenge.challengeTime ).AddSeconds( ActiveChallenge.ServerLocalTimeDifference.TotalSeconds );
		bool animateShow = true;

		if ( ChallengeEndTime < ParseUserData.Now() ) {
			ChallengeEndTime = ParseUserData.Now().AddSeconds( 0.4f );
			animateShow = false;
		}

		Singleton<ChallengeController>.Instance.ShowActiveChallenge( animateShow );
	}


	/// <summary>
	/// Activates the oldest queued challenge only when no StandBy or Active challenge is held, the
	/// player's vehicle is not broken, the queue is not empty and no release is running.
	/// </summary>
	void SetNextActiveChallenge() {
		if ( ActiveChallenge != null ) {
			if ( ActiveChallenge.status == Challenge.ChallengeStatus.StandBy ||
				ActiveChallenge.status == Challenge.ChallengeStatus.Active ) {
				return;
			}
		}
		if ( ParseManager.user.IsBrokenVehicle( ParseManager.user.userData ) ) {
			return;
		}
		if ( _challengesQueue.Count <= 0 ) {
			return;
		}
		if ( ReleasingChallenge )
			return;

		ActiveChallenge = _challengesQueue.First();
		Singleton<ChallengeController>.Instance.ShowActiveChallenge( true );
		_challengesQueue.Remove( ActiveChallenge );
	}

	/// <summary>
	/// Expects ActiveChallenge to be set. The start level comes from the map's current level, and
	/// time and target level are computed from it.
	/// </summary>
	public void StartActiveChallenge() {
		if ( ActiveChallenge.status == Challenge.ChallengeStatus.Active ) {
			return;
		}
		ActiveChallenge.status = Challenge.ChallengeStatus.Active;
		ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
		ActiveChallenge.startLevel = Singleton<ChallengeController>.Instance.Map.currentLevel;

		ActiveChallenge.challengeTime = CalcChallengeTime( ActiveChallenge );
		ActiveChallenge.targetLevel = CalcChallengeLevel( ActiveChallenge );

		// The countdown only starts once the save has completed, so the end time is measured from
		// that moment and not from the status change time stored above. This callback runs on the
		// main thread, between frames.
		ActiveChallenge.SaveAsync().ContinueWith( ( t ) => {
			ChallengeEndTime = ParseUserData.Now().AddSeconds( ActiveChallenge.challengeTime );
		}, TaskScheduler.FromCurrentSynchronizationContext() );
		ParseManager.user.SaveUserData();
	}

	/// <summary>
	/// Adds MaxQuestions over levelsToBeat consecutive levels from startLevel. With startLevel 10,
	/// levelsToBeat 3 and MaxQuestions 5, 6, 7, it passes 18 to CalculateChallengeTime;
	/// levelsToBeat 0 passes 0.
	/// </summary>
	public static int CalcChallengeTime( Challenge challenge ) {
		int maxQuestions = 0;
		for ( int i = 0, cnt = challenge.levelsToBeat; i < cnt; i++ ) {
			maxQuestions += GameplayManager.instance.GetSetupForLevel( challenge.startLevel + i ).MaxQuestions;
		}
		return challenge.CalculateChallengeTime( maxQuestions );
	}
	public static int CalcChallengeLevel( Challenge challenge ) {
		return challenge.CalculateChallengeLevel( challenge.startLevel );
	}


	/// <summary>
	/// Each threshold fires once, when it is crossed between two frames: a timer of 4.02 followed
	/// by 3.99 fires expire-soon, and 0.01 followed by -0.01 fires expiry.
	/// </summary>
	void Update() {
		TimeSpan timeLeft = _challengeEndTime - ParseUserData.Now();
		float remainingTime = (float)timeLeft.TotalSeconds;
		if ( remainingTime <= 4f && _challengeTimer > 4f ) {
			OnTimeExpireSoon();
		}
		if ( remainingTime < 0f && _challengeTimer > 0f ) {
			OnTimerExpired();
		}
		_challengeTimer = remainingTime;
	}


	void OnLevelPassed( Events.LevelPassed e ) {
		// Reacts to levels from targetLevel - 1 upward: with targetLevel 15, passing level 14 or
		// any higher level counts as beating the challenge.
		if ( ActiveChallenge == null || e.Level < ActiveChallenge.targetLevel - 1 ) {
			return;
		}
		OnLevelBeaten();
	}
	void OnTimeExpireSoon() {
		Singleton<ChallengeController>.Instance.TimeExpireSoon();
	}
	/// <summary>
	/// Only an Active challenge can fail. A non-negative recoveryFactor scales damage by 1 minus
	/// the factor, clamped to 0..1: 600 s with 0.25 gives 450 s. A negative factor keeps the stored
	/// value, and a negative livesDamage on the vehicle keeps the challenge's value. The vehicle is
	/// marked broken, the challenger is notified and the result is queued for release.
	/// </summary>
	void OnTimerExpired() {
		if ( ActiveChallenge == null || ActiveChallenge.status != Challenge.ChallengeStatus.Active ) {
			return;
		}
		string selectedVehicleId = ParseManager.user.GetSelectedVehicle();
		VehicleEntry veh = Singleton<VehicleDatabase>.Instance.GetVehicleWithId( selectedVehicleId );

		ActiveChallenge.status = Challenge.ChallengeStatus.OpponentFail;
		ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
		ActiveChallenge.vehicleId = ParseManager.user.GetSelectedVehicle();
		ActiveChallenge.vehicleDamageSeconds = veh.recoveryFactor >= 0
			? (int)( ActiveChallenge.vehicleDamageSeconds * Mathf.Clamp01( 1f - veh.recoveryFactor ) )
			: ActiveChallenge.vehicleDamageSeconds;
		ActiveChallenge.livesDamage = veh.livesDamage >= 0
			? veh.livesDamage
			: ActiveChallenge.livesDamage;
		AddToBrokenVehicles( ActiveChallenge );
		ParseManager.user.SaveUserData();
		ActiveChallenge.SaveAsync();

		string title = "push_challenger_success";
		string message = "push_challenger_success_2";
		Singleton<ChallengeController>.Instance.SendPushToChallengeChallenger( ActiveChallenge, title, message, 10, string.Empty );

		_pendingChallenges.Add( ActiveChallenge );
		ActiveChallenge = null;
	}
	/// <summary>
	/// The player's level is set to the target level and saved. Only in the save callback is the
	/// challenge saved, queued as a result and cleared. Because the status is no longer Active,
	/// OnTimerExpired returns early after _challengeEndTime is reset here.
	/// </summary>
	void OnLevelBeaten() {
		if ( ActiveChallenge == null || ActiveChallenge.status != Challenge.ChallengeStatus.Active ) {
			return;
		}
		ActiveChallenge.status = Challenge.ChallengeStatus.OpponentSuccess;
		ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
		ActiveChallenge.vehicleId = ParseManager.user.GetSelectedVehicle();
		FacebookController.SetMyScore( ActiveChallenge.targetLevel );
		ParseManager.user.SetGameData( ActiveChallenge.targetLevel, -1, -1, -1, -1, false );
		ParseManager.user.SaveUserData( true, ( t ) => {
			ActiveChallenge.SaveAsync();
			_pendingChallenges.Add( ActiveChallenge );
			ActiveChallenge = null;
		} );
		_challengeEndTime = DateTime.MinValue;
	}


	/// <summary>
	/// Ends a StandBy or Active challenge as an opponent success at once. It is marked
	/// opponentNotified and never added to _pendingChallenges, so no result animation follows. The
	/// setter turns the timer hugely negative, so Update fires nothing.
	/// </summary>
	public void OnAvoidPurchase() {
		if ( ActiveChallenge == null ) return;
		if ( ActiveChallenge.status != Challenge.ChallengeStatus.StandBy && ActiveChallenge.status != Challenge.ChallengeStatus.Active ) return;

		Singleton<ChallengeController>.Instance.PlayMissileExplosion( ActiveChallenge, ActiveChallenge.startLevel, Singleton<MapLocationManager>.Instance.GetCarLogicForLevel( ActiveChallenge.startLevel ), false, DateTime.Now, string.Empty, false, false, false, false, ()=>{}, 1.5f );

		ActiveChallenge.status = Challenge.ChallengeStatus.OpponentSuccess;
		ActiveChallenge.statusUpdateDateTime = ParseUserData.Now();
		ActiveChallenge.opponentNotified = true;
		ActiveChallenge.SaveAsync();
		ActiveChallenge = null;
		ParseManager.user.SaveUserData();

		ChallengeEndTime = DateTime.MinValue;
	}


	public void CancelExistingChallenge( Challenge challenge ) {
		StartCoroutine( CancelExistingChallengeCoroutine( challenge ) );
	}

	/// <summary>
	/// Only StandBy challenges can be canceled. On server success the cancel is released locally,
	/// with the refund, push cancel and marker removal of ReleaseCanceled; on failure the
	/// controller reports an error.
	/// </summary>
	IEnumerator CancelExistingChallengeCoroutine( Challenge challenge ) {
		if ( challenge.status != Challenge.ChallengeStatus.StandBy ) {
			yield break;
		}

		Task<int> task = ParseCloud.CallFunctionAsync<int> (
			"cancelChallenge", new Dictionary<string, System.Object> {
			{ "challengeId", challenge.ObjectId }
		}
		);
		while ( !task.IsCompleted ) {
			yield return null;
		}
		if ( task.IsFaulted || task.IsCanceled ) {
			Singleton<ChallengeController>.Instance.ExistingChallengeCancelError();
			yield break;
		} else {
			List<Challenge> challengesList = new List<Challenge>();
			challengesList.Add( challenge );
			ReleaseCanceled( challengesList );
		}
	}


	//Challenge completion popups
	void ReleaseNotification() {
		if ( _pendingChallenges.Where( c=>!c.RecentlyReleased ).Count()<=0 ) {
			return;
		}
		if ( !Singleton<ChallengeController>.Instance.Popups.CanReleaseChallenge() ) {
			return;
		}
		if ( _recording ) {
			return;
		}

		Challenge challengeToRelease = _pendingChallenges.FirstOrDefault( c=>!c.RecentlyReleased );
		if ( challengeToRelease.status != Challenge.ChallengeStatus.OpponentSuccess && challengeToRelease.status != Challenge.ChallengeStatus.OpponentFail ) {
			Debug.LogWarning( "Trying to release the challenge in wrong state" );
			return;
		}

		bool isChallengerSide = false;
		bool isError = false;
		bool showVehicleGlowing = true;
		bool showCarDestroyIndicator = false;
		bool endgameState = false;
		int resultAtLevel = -1;
		string vehicleId = string.Empty;
		DateTime recoveryTime = DateTime.MinValue;

		ParseObject oppData = Singleton<VehicleDatabase>.Instance.GetDataForUser( challengeToRelease.opponent.ObjectId );

		// The user is on the challenger side when the opponent's cached data is not the user's
		// own.
		if ( !ParseManager.user.userData.HasSameId( oppData ) ) {
			isChallengerSide = true;
		}
		// Uses the opponent's selected vehicle when the challenge holds no vehicle id or holds
		// "N/A".
		if ( string.IsNullOrEmpty( challengeToRelease.vehicleId ) || challengeToRelease.vehicleId == "N/A" ) {
			vehicleId = ParseManager.user.GetData<string>( oppData, "selectedVehicle" );
		} else {
			vehicleId = challengeToRelease.vehicleId;
		}
		List<ParseUserData.BrokenVehicle> brokenVehicles = ParseManager.user.GetBrokenVehicles( oppData );
		ParseUserData.BrokenVehicle broken = brokenVehicles.FirstOrDefault( bv=>bv.VehicleId == vehicleId );
		// Without a broken-vehicle entry, recovery is computed from the challenge: a status stamp
		// T, 600 damage seconds and a +5 s offset give T + 605 s.
		if ( broken == null ) {
			recoveryTime = challengeToRelease.statusUpdateDateTime.AddSeconds( challengeToRelease.vehicleDamageSeconds ).AddSeconds( challengeToRelease.ServerLocalTimeDifference.TotalSeconds );
		} else {
			recoveryTime = broken.RecoveryTime;
		}

		// Success places the result at startLevel; failure uses the opponent's current
		// gameplayLevel and stays -1 without opponent data.
		if ( challengeToRelease.status == Challenge.ChallengeStatus.OpponentSuccess ) {
			isError = false;
			resultAtLevel = challengeToRelease.startLevel;
		} else if ( challengeToRelease.status == Challenge.ChallengeStatus.OpponentFail ) {
			isError = true;
			if ( oppData != null )
				resultAtLevel = ParseManager.user.GetData<int>( oppData, "gameplayLevel" );
		}

		CarLogic oppLogic = Singleton<MapLocationManager>.Instance.GetCarLogicForLevel( resultAtLevel );
		CarLogic selfLogic = Singleton<MapLocationManager>.Instance.GetCarLogicForUser( oppData.ObjectId );

		// The destroy indicator shows only on failure, when the car at the result level is the
		// user's own car logic and its selected car matches vehicleId.
		showCarDestroyIndicator = isError;
		if ( selfLogic != oppLogic ) {
			showCarDestroyIndicator = false;
		}
		if ( oppLogic != null && oppLogic.selectedCar != vehicleId ) {
			showCarDestroyIndicator = false;
		}
		// No car logic at the result level is treated as the endgame state.
		if ( oppLogic == null ) {
			endgameState = true;
		} else {
			endgameState = false;
		}

		// After the animation, success pays the opponent coins, hints and donuts, while failure
		// pays the challenger coins and costs the opponent livesDamage lives. The side that
		// watched is marked notified and saved, and the popup follows a second later.
		Singleton<ChallengeController>.Instance.PlayMissileExplosion( challengeToRelease, resultAtLevel, oppLogic, endgameState, recoveryTime, vehicleId, isError, showVehicleGlowing, showCarDestroyIndicator, isChallengerSide, ()=>{
			ChallengeResult.SetChallenge( challengeToRelease );
			if ( challengeToRelease.status == Challenge.ChallengeStatus.OpponentSuccess ) {
				if ( isChallengerSide ) {
					ChallengeResult.ResultType = ChallengeResult.Type.ChallengerFail;
					challengeToRelease.challengerNotified = true;
				} else {
					ChallengeResult.ResultType = ChallengeResult.Type.OpponentSuccess;
					challengeToRelease.opponentNotified = true;
					StoreController.GiveCoinsPending( challengeToRelease.coinsReward, false );
					StoreController.GiveHintsPending( challengeToRelease.hintsReward );
					StoreController.GiveDonutsPending( challengeToRelease.donutsReward, false );
				}

			} else if ( challengeToRelease.status == Challenge.ChallengeStatus.OpponentFail ) {
				if ( isChallengerSide ) {
					ChallengeResult.ResultType = ChallengeResult.Type.ChallengerSuccess;
					challengeToRelease.challengerNotified = true;
					StoreController.GiveCoinsPending( challengeToRelease.coinsReward, false );
				} else {
					ChallengeResult.ResultType = ChallengeResult.Type.OpponentFail;
					challengeToRelease.opponentNotified = true;
					LivesCounter.Instance.AddLivesPending( -challengeToRelease.livesDamage );
				}
			}

			Invoke( "FinishRelease", 1f );
			UpdatePendingOpponents();
			challengeToRelease.SaveAsync();
		}, 0f );

		// These lines run when the animation starts: popups are blocked, the challenge is marked
		// released so the next tick skips it, and _releasingChallenge pauses my-challenge loading
		// and activation until FinishRelease.
		PopupManager.AllowPopups = false;
		challengeToRelease.RecentlyReleased = true;
		_releasingChallenge = true;
		_myChallenges.Remove( challengeToRelease.ObjectId );
	}

	void FinishRelease() {
		// Shows the result popup set up in the animation callback, then lifts both blocks.
		Singleton<ChallengeController>.Instance.Popups.PopupShow( PopupType.ChallengeResult );
		PopupManager.AllowPopups = true;
		_releasingChallenge = false;
	}


	/// <summary>
	/// Records the vehicle as broken with its damage seconds and donut price and saves user data.
	/// It then cancels any recovery push for that vehicle and schedules a new localized one after
	/// RecoveryDurationSeconds.
	/// </summary>
	void AddToBrokenVehicles( Challenge challenge ) {
		ParseUserData.BrokenVehicle broken = new ParseUserData.BrokenVehicle( challenge.vehicleId, challenge.vehicleDamageSeconds, challenge.recoveryDonutsPrice );
		ParseManager.user.AddBrokenVehicle( broken );
		ParseManager.user.SaveUserData();

		SendPushRequest.CancelPushBrokenRecovery( broken.VehicleId );
		string title = Singleton<LocalizationManager>.Instance.GetLocalizedString( "vehicle_recovered" );
		string message = Singleton<LocalizationManager>.Instance.GetLocalizedString( "vehicle_recovered_2" );
		SendPushRequest.SendPushBrokenRecovery( broken.VehicleId, title, message, broken.RecoveryDurationSeconds );
	}
}
