/*
 * Keeps a target number of pooled citizens walking between waypoints near the visible screen.
 * `Start` works out the camera's vertical bounds and turns every waypoint link into directed
 * pairs. `Prewarm` fills up to the target and starts a `TryInit` loop that tops up every
 * `CheckPeriod` seconds. Citizens ask for spawn and next pairs through the `Get...WPPair` methods.
 * `CitizensCount` must stay in step with the pool, so every take and release goes through
 * `InstantiateCitizen`, `ReleaseCitizen` or `ReleaseAll`.
 */
using System;
using System.Linq;
using UnityEngine;

public class CitizenController : Singleton<CitizenController>
{
    public CitizenController ()
    {

    }

    #region Publics Parameters

    public float CheckPeriod = 4f;

    public int MaxInstantion = 2;
    public int TargetCitizensCount = 10;
    public int CitizensCount;

    #endregion

    #region Parameters

    private CitizenWaypoint[] _waypoints;
    public RectTransform ScreenObject;
    private float _screenTopBound;
    private float _screenBottomBound;
    private bool _initializationTime;

    #endregion

    #region Properties

    public bool InitializationTime
    {
        get
        {
            return this._initializationTime;
        }
        set
        {
            this._initializationTime = value;
        }
    }

    #endregion

    [Serializable]
    public struct WPPair
    {
        public WPPair(CitizenWaypoint a, CitizenWaypoint b)
        {
            A = a;
            B = b;
        }

        public CitizenWaypoint A;
        public CitizenWaypoint B;
    }

    /// <summary>
    /// Directed links, one entry per direction, with no duplicates.
    /// </summary>
    public System.Collections.Generic.List<WPPair> WPPairs = new System.Collections.Generic.List<WPPair>();
    public System.Collections.Generic.List<WPPair> OccupiedWPPairs = new System.Collections.Generic.List<WPPair>();

    void Start ()
    {
        // With the screen object at y 0 and orthographic size 5, the bounds are -5 and 5.
        _screenTopBound = ScreenObject.transform.position.y + Camera.main.orthographicSize;
        _screenBottomBound = ScreenObject.transform.position.y - Camera.main.orthographicSize;


        // Finds only active waypoints that are present when `Start` runs.
        _waypoints = FindObjectsOfType<CitizenWaypoint>();

        foreach (var wp in _waypoints)
        {
            foreach (var cwp in wp.ConnectedWaypoints)
            {
                var pair1 = new WPPair(wp, cwp);
                var pair2 = new WPPair(cwp, wp);

                // Both directions are added, so a link listed on only one waypoint still gives two
                // pairs. The `Any` checks stop a link listed on both ends from being added twice.
                if (!WPPairs.Any(p => p.A == pair1.A && p.B == pair1.B))
                {
                    WPPairs.Add(pair1);
                }

                if (!WPPairs.Any(p => p.A == pair2.A && p.B == pair2.B))
                {
                    WPPairs.Add(pair2);
                }
            }
        }
    }

    public void Prewarm()
    {
        for (int i = 0; i < TargetCitizensCount; i++)
        {
            InstantiateCitizen(true);
        }
        // Timing while game started
        Invoke("TryInit", CheckPeriod);
    }

    public bool CheckInVerticalBounds(Transform t)
    {
        return CheckInVerticalBounds(t, 0);
    }

    public bool CheckInVerticalBounds(Transform t, float accuracy)
    {
        // Both comparisons are strict, and a positive accuracy widens the range. With bounds -5..5
        // and accuracy 1, any y in (-6, 6) passes.
        if (t.position.y - accuracy < _screenTopBound && t.position.y + accuracy > _screenBottomBound)
            return true;

        return false;
    }

    public void TryInit()
    {
        // Rescheduling comes first, so the loop keeps going even when the early return is taken.
        // Only `ReleaseAll` stops it.
        Invoke("TryInit", CheckPeriod);

        if (CitizensCount >= TargetCitizensCount)
        {
            return;
        }

        var instCount = MaxInstantion;

        // Spawns `MaxInstantion` at once. With 9 of 10 citizens and a value of 2, up to 11 can
        // result if the pool has them.
        for (int i = 0; i < instCount; i++)
        {
            InstantiateCitizen();
        }
    }

    public WPPair GetRandomSpawnWPPair()
    {
        var wpPairs =
            WPPairs.Where(
                wpp => wpp.A.CanSpawn && (CheckInVerticalBounds(wpp.A.transform) || CheckInVerticalBounds(wpp.B.transform))).ToArray();
        // Callers must check for this pair with null ends.
        if (wpPairs.Length == 0)
        {
            return new WPPair(null, null);
        }

        var randomIndex = UnityEngine.Random.Range(0, wpPairs.Length);

        return wpPairs[randomIndex];
    }

    public WPPair GetRandomWPPair()
    {
        var wpPairs = WPPairs.Where(wpp => CheckInVerticalBounds(wpp.A.transform) || CheckInVerticalBounds(wpp.B.transform)).ToArray();
        if (wpPairs.Length == 0)
        {
            return new WPPair(null, null);
        }

        var randomIndex = UnityEngine.Random.Range(0, wpPairs.Length);

        return wpPairs[randomIndex];
    }

    public WPPair GetNextWPPair(WPPair prevPair, CitizenWaypoint fromWP)
    {
        // The next pair is chosen at random from the links leaving `fromWP`, which may include the
        // reverse of the pair just walked.
        var wpPairs = WPPairs.Where(wpp => wpp.A == fromWP).ToArray();
        if (wpPairs.Length == 0)
        {
            return new WPPair(null, null);
        }

        var randomIndex = UnityEngine.Random.Range(0, wpPairs.Length);

        return wpPairs[randomIndex];
    }

    public static float ObjectsDistance(Transform transform1, Transform transform2)
    {
        return 0f;
    }

    public void InstantiateCitizen(bool prewarm = false)
    {
        var c =  Singleton<CitizenPool>.Instance.GetRandomCitizen();
        // An empty pool leaves the count unchanged.
        if (c == null)
        {
            return;
        }
        
        CitizensCount++;

        c.Init(prewarm);
    }

    public void ReleaseCitizen(Citizen c)
    {
        // Releasing a citizen that is not in use is ignored, so the count cannot drop twice for
        // one citizen.
        if (!Singleton<CitizenPool>.Instance.IsInUse(c))
        {
            return;
        }
        Singleton<CitizenPool>.Instance.ReleaseCitizen(c);
        CitizensCount--;
    }

    public void ReleaseAll()
    {
        CitizensCount = 0;
        Singleton<CitizenPool>.Instance.ReleaseAll();
        CancelInvoke("TryInit");
    }


}
