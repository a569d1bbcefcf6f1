/*
 * Animates one pedestrian walking along a pair of waypoints supplied by CitizenController. Init
 * picks a pair (any pair when prewarming, a spawn pair otherwise). Update then advances a progress
 * value from 0 toward 1 and interpolates between the two waypoints. At either end the citizen may
 * be handed back to the controller; otherwise it asks for the next pair and walks on. Invoke
 * timers alternate Pause and Continue at random intervals, and Continue may reverse the walk.
 * Contact with other citizens or car colliders makes it turn back, and during initialization time
 * such contact repositions or releases it. Animator triggers choose the walk and idle poses.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Citizen : MonoBehaviour
{
    [System.Serializable]
    public enum AnimationState
    {
        Down1,
        Down2,
        DownIdle,
        Up1,
        Up2,
        UpIdle
    }

    [System.Serializable]
    public class AnimationMapState
    {
        public Sprite StateSprite;
        public AnimationState State;
    }

    public bool TwoFrameAnimation = false;

    /// <summary>
    /// Built once in Awake from CitizenAnimationMap; the first entry for a state wins and later
    /// duplicates are skipped.
    /// </summary>
    Dictionary<AnimationState, Sprite> _animationMapDict = new Dictionary<AnimationState, Sprite>();
    public List<AnimationMapState> CitizenAnimationMap = new List<AnimationMapState>();

    private Animator _citizenAnimator;
    private Image _citizenImage;
    private RectTransform _rectTransform;

    private CitizenController.WPPair _waypoints;
    private float _progress = 0.0001f;
    /// <summary>
    /// +1 moves from A toward B, and -1 moves back toward A.
    /// </summary>
    private float _walkSign = 1f;
    /// <summary>
    /// Progress gained per second, chosen so that a full A-to-B walk takes distance / Speed
    /// seconds.
    /// </summary>
    private float _normalizedStep;
    public float Speed = 0.15f;

    public enum WalkDirection
    {
        UpRight,
        UpLeft,
        DownRight,
        DownLeft
    }

    private WalkDirection _walkDirection;
    private bool _walk = false;

    void Awake()
    {
        foreach (var state in CitizenAnimationMap)
        {
            if (_animationMapDict.ContainsKey(state.State))
            {
                continue;
            }
            else
            {
                _animationMapDict.Add(state.State, state.StateSprite);
            }
        }
    }

    public Animator CitizenAnimator
    {
        get
        {
            if (_citizenAnimator == null)
            {
                _citizenAnimator = GetComponent<Animator>();
            }

            return _citizenAnimator;
        }
    }

    public Image CitizenImage
    {
        get
        {
            if (_citizenImage == null)
            {
                _citizenImage = GetComponent<Image>();
            }

            return _citizenImage;
        }
    }

    public RectTransform CitizenTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            return _rectTransform;
        }
    }

    public CitizenController.WPPair WaypointsPair
    {
        get
        {
            return _waypoints;
        }
    }

    /// <summary>
    /// Counts stay callbacks against cars outside initialization time; it resets when a car leaves
    /// or when the count passes 10.
    /// </summary>
    private int _triggerStayCounter;

    private float DistanceToObject()
    {
        return 0f;
    }

    private void GetViewportVisibility()
    {
    }

    public void OnStateEnter(AnimationState state)
    {
        // The dictionary lookup throws if the state has no sprite in the map.
        CitizenImage.sprite = _animationMapDict[state];
    }

    public void Init(bool prewarm = false)
    {
        CitizenController.WPPair pair;
        if (prewarm == true)
        {
            pair = Singleton<CitizenController>.Instance.GetRandomWPPair();
        }
        else
        {
            pair = Singleton<CitizenController>.Instance.GetRandomSpawnWPPair();
        }

        // A pair without an A waypoint cannot be walked, so the citizen is handed back to the
        // controller at once.
        if (pair.A == null)
        {
            Singleton<CitizenController>.Instance.ReleaseCitizen(this);
            return;
        }

        _waypoints = pair;

        // The position is set to A after StartWalking; a prewarm progress picked there takes
        // effect on the next Update, which moves the citizen along the path.
        StartWalking(prewarm);
        transform.position = _waypoints.A.transform.position;

        GetComponent<BoxCollider>().enabled = true;

        // The first pause comes 1 to 5 seconds after spawning.
        float pauseTime = Random.Range(1f, 5f);
        Invoke("Pause", pauseTime);
    }

    /// <summary>
    /// Cancels both pending timers, so a recycled citizen does not pause or resume on an old
    /// schedule.
    /// </summary>
    public void Reset()
    {
        CancelInvoke("Continue");
        CancelInvoke("Pause");
        _walk = false;
        _walkSign = 1f;
    }

    private void Pause()
    {
        StopWalkAnimation();
        _walk = false;

        float continueTime = Random.Range(1f, 5f);
        Invoke("Continue", continueTime);

        // A citizen that fails the controller's vertical bounds check is released while it stands.
        if (Singleton<CitizenController>.Instance.CheckInVerticalBounds(transform, 0.3f) == false)
        {
            Singleton<CitizenController>.Instance.ReleaseCitizen(this);
        }
    }

    private void Continue()
    {
        _walk = true;
        // Choose with two equal weights returns 0 or 1, which maps to -1 or +1, so the citizen
        // resumes forward or backward with even odds.
        _walkSign = Choose(new float[] { 0.5f, 0.5f }) * 2 - 1;
        StartWalkAnimation();

        // Walks last 1 to 20 seconds between pauses of 1 to 5 seconds.
        float pauseTime = Random.Range(1f, 20f);
        Invoke("Pause", pauseTime);
    }

    public void StartWalking(bool prewarm = false)
    {
        // For example, waypoints 3 units apart at Speed 0.15 give 20 seconds per leg and a step of
        // 0.05 per second.
        Vector3 delta = _waypoints.A.transform.position - _waypoints.B.transform.position;
        float normalizedTime = delta.magnitude / Speed;
        _normalizedStep = 1.0f / normalizedTime;
        _progress = 0.001f;
        _walkSign = 1f;
        // Direction and facing are set first, because StartWalkAnimation reads _walkDirection.
        SwitchDirection();
        StartWalkAnimation();

        if (prewarm == true)
        {
            _progress = Random.Range(0.01f, 0.99f);
        }

        _walk = true;
    }

    void Update()
    {
        if (_walk == false)
        {
            return;
        }

        if (_waypoints.A == null)
        {
            return;
        }

        // Progress can step past 1 or below 0 for one frame; Vector3.Lerp clamps its parameter, so
        // the citizen stops exactly on the waypoint.
        _progress += _walkSign * _normalizedStep * Time.deltaTime;
        transform.position = Vector3.Lerp(_waypoints.A.transform.position, _waypoints.B.transform.position, _progress);

        // Both end checks run in the same frame. After TargetWaypointReached restarts the walk at
        // 0.001, the second check fails, so only one end is handled per frame.
        if (_progress >= 1f)
        {
            TargetWaypointReached();
        }

        if (_progress <= 0f)
        {
            InitialWaypointReached();
        }
    }

    private void InitialWaypointReached()
    {
        StopWalkAnimation();
        _walk = false;
        // At a spawn waypoint there is an even chance of release.
        if (_waypoints.A.CanSpawn == true)
        {
            int choice = Choose(new float[] { 0.5f, 0.5f });
            if (choice > 0)
            {
                Singleton<CitizenController>.Instance.ReleaseCitizen(this);
            }
        }

        if (Singleton<CitizenController>.Instance.CheckInVerticalBounds(transform, 0.3f) == false)
        {
            Singleton<CitizenController>.Instance.ReleaseCitizen(this);
        }

        // The next pair is chosen from the waypoint just reached; if it has no A, the citizen is
        // released.
        _waypoints = Singleton<CitizenController>.Instance.GetNextWPPair(_waypoints, _waypoints.A);

        if (_waypoints.A == null)
        {
            Singleton<CitizenController>.Instance.ReleaseCitizen(this);
            return;
        }

        StartWalking();
    }

    private void TargetWaypointReached()
    {
        StopWalkAnimation();
        _walk = false;
        if (_waypoints.B.CanSpawn == true)
        {
            int choice = Choose(new float[] { 0.5f, 0.5f });
            if (choice > 0)
            {
                Singleton<CitizenController>.Instance.ReleaseCitizen(this);
            }
        }

        if (Singleton<CitizenController>.Instance.CheckInVerticalBounds(transform, 0.3f) == false)
        {
            Singleton<CitizenController>.Instance.ReleaseCitizen(this);
        }

        // Same handover as at A, but the next pair starts from B, the waypoint just reached.
        _waypoints = Singleton<CitizenController>.Instance.GetNextWPPair(_waypoints, _waypoints.B);

        if (_waypoints.A == null)
        {
            Singleton<CitizenController>.Instance.ReleaseCitizen(this);
            return;
        }

        StartWalking();
    }

    /// <summary>
    /// Compares B with A in world space: an equal y counts as down and an equal x as left.
    /// </summary>
    private void SwitchDirection()
    {
        bool goingUp = false;
        bool goingRight = false;

        if (_waypoints.B.transform.position.y > _waypoints.A.transform.position.y)
        {
            goingUp = true;
        }

        if (_waypoints.B.transform.position.x > _waypoints.A.transform.position.x)
        {
            goingRight = true;
        }

        if (goingUp && goingRight)
        {
            _walkDirection = WalkDirection.UpRight;
        }
        else if (goingUp && !goingRight)
        {
            _walkDirection = WalkDirection.UpLeft;
        }
        else if (!goingUp && goingRight)
        {
            _walkDirection = WalkDirection.DownRight;
        }
        else
        {
            _walkDirection = WalkDirection.DownLeft;
        }

        // UpLeft and DownRight mirror the sprite horizontally; the other two use a positive x
        // scale. The scale's size is kept in both cases.
        if (_walkDirection == WalkDirection.UpLeft || _walkDirection == WalkDirection.DownRight)
        {
            CitizenTransform.localScale = new Vector3(-Mathf.Abs(CitizenTransform.localScale.x), CitizenTransform.localScale.y, CitizenTransform.localScale.z);
        }
        else
        {
            CitizenTransform.localScale = new Vector3(Mathf.Abs(CitizenTransform.localScale.x), CitizenTransform.localScale.y, CitizenTransform.localScale.z);
        }

    }

    /// <summary>
    /// Reverses along the same pair without changing facing; the animation trigger is refreshed
    /// only while walking.
    /// </summary>
    private void GoBack()
    {
        _walkSign *= -1f;

        if (_walk == true)
        {
            StartWalkAnimation();
        }
    }

    private void StopWalkAnimation()
    {
        // Animator calls are skipped while the object or component is inactive.
        if (isActiveAndEnabled == false)
        {
            return;
        }

        CitizenAnimator.ResetTrigger("GoUp");
        CitizenAnimator.ResetTrigger("GoDown");
        CitizenAnimator.SetTrigger("Idle");
    }

    private void StartWalkAnimation()
    {
        if (isActiveAndEnabled == false)
        {
            return;
        }

        CitizenAnimator.SetBool("2Frame", TwoFrameAnimation);
        CitizenAnimator.ResetTrigger("Idle");

        // Up-facing pairs play GoUp when moving forward and GoDown when moving back; down-facing
        // pairs do the reverse.
        if (_walkDirection == WalkDirection.UpLeft || _walkDirection == WalkDirection.UpRight)
        {
            if (_walkSign > 0)
            {
                CitizenAnimator.SetTrigger("GoUp");
            }
            else
            {
                CitizenAnimator.SetTrigger("GoDown");
            }
        }
        else
        {
            if (_walkSign > 0)
            {
                CitizenAnimator.SetTrigger("GoDown");
            }
            else
            {
                CitizenAnimator.SetTrigger("GoUp");
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only other citizens and car colliders make the citizen turn back; other triggers are
        // ignored.
        if (other.GetComponent<Citizen>() == null && other.GetComponent<CarCollideCitizen>() == null)
        {
            return;
        }

        GoBack();
    }

    private void OnTriggerStay(Collider other)
    {
        // Outside initialization time, a car overlap that lasts more than 10 stay callbacks
        // releases the citizen, while citizen contacts do nothing here.
        if (Singleton<CitizenController>.Instance.InitializationTime == false)
        {
            if (other.GetComponent<CarCollideCitizen>() != null)
            {
                _triggerStayCounter++;
            }

            if (_triggerStayCounter > 10)
            {
                _triggerStayCounter = 0;
                Singleton<CitizenController>.Instance.ReleaseCitizen(this);
            }

            return;
        }

        // During initialization time, overlapping citizens are moved to a random point on their
        // pair, and any car overlap releases the citizen at once.
        if (other.GetComponent<Citizen>() != null)
        {
            _progress = Random.Range(0.01f, 0.99f);
        }

        if (other.GetComponent<CarCollideCitizen>() != null)
        {
            Singleton<CitizenController>.Instance.ReleaseCitizen(this);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<CarCollideCitizen>() != null)
        {
            _triggerStayCounter = 0;
        }
    }

    /// <summary>
    /// Returns a weighted random index. With weights {0.5, 0.5} the sum is 1: a roll of 0.7 passes
    /// index 0 (0.7 ≥ 0.5), drops to 0.2 and returns 1. The final return covers a roll equal to the
    /// sum, since Random.value can reach 1.
    /// </summary>
    private int Choose(float[] probs)
    {
        float sum = 0;
        foreach (float prob in probs)
        {
            sum += prob;
        }

        float value = Random.value * sum;
        for (int i = 0; i < probs.Length; i++)
        {
            if (value < probs[i])
            {
                return i;
            }
            else
            {
                value -= probs[i];
            }
        }

        return probs.Length - 1;
    }
}
