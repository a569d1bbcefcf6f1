using UnityEngine;

/// <summary>
/// The map's ambient animation: a flier going from one random waypoint to another. It stops and
/// hides during gameplay and interstitials.
/// </summary>
public class RandomFly : Singleton<RandomFly>
{
    public Transform flier;
    public Transform[] waypoints;
    public float speed = 50f;

    private Transform _target;
    private bool _flying = true;

    void Update()
    {
        if (!_flying)
            return;

        if (_target == null)
        {
            _target = waypoints[Random.Range(0, waypoints.Length)];
        }
        float distance = (_target.position - flier.position).magnitude;
        float step = speed * Time.deltaTime;
        if (distance <= step)
        {
            flier.position = _target.position;
            _target = null;
        }
        else
        {
            flier.position = Vector3.Lerp(flier.position, _target.position, step / distance);
        }
    }

    public void OnGameplayEnter()
    {
        _flying = false;
        flier.gameObject.SetActive(false);
    }

    public void OnGameplayLeave()
    {
        _flying = true;
        flier.gameObject.SetActive(true);
    }
}
