/*
 * Keeps a mesh collider on a car's UI element placed and shaped for the car's facing, so citizens
 * can react to it. Start records the initial anchored offset. SwitchCarDirection mirrors the
 * parent for cars marked NegativeScale and flips that offset by direction. SetBounds replaces the
 * rotation, offset and scale sizes while keeping their current signs. Each of these sets the
 * collider to convex, and Update can tie the collider's enabled state to the citizen controller's
 * initialization time.
 */
using UnityEngine;

public class CarCollideCitizen : MonoBehaviour
{
    private MeshCollider _collider;
    /// <summary>
    /// When true, Update sets the collider's enabled state every frame from
    /// CitizenController.InitializationTime; when false, the enabled state is never touched here.
    /// </summary>
    public bool DisableAfterInitialization = false;
    public bool NegativeScale = false;
    /// <summary>
    /// Anchored offset used for the up-facing directions; the down-facing directions use its
    /// negation.
    /// </summary>
    private Vector2 _position;

    public MeshCollider ColliderComponent
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<MeshCollider>();
            }

            return _collider;
        }
    }

    void Start()
    {
        _collider = GetComponent<MeshCollider>();
        // The cast needs a RectTransform; on a plain Transform it yields null and this line
        // throws.
        _position = (transform as RectTransform).anchoredPosition;
        ColliderComponent.convex = true;
    }

    public void SwitchCarDirection(CarLogic.CarDirection direction)
    {
        // Only mirrored cars flip the parent: TopLeft and DawnRight get x scale -1, and every
        // other direction gets +1.
        if (NegativeScale == true)
        {
            if (direction == CarLogic.CarDirection.TopLeft || direction == CarLogic.CarDirection.DawnRight)
            {
                transform.parent.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.parent.localScale = new Vector3(1, 1, 1);
            }
        }

        // Up-facing directions restore the stored offset, and down-facing ones use its point
        // reflection, so (20, 5) becomes (-20, -5). Any other direction value leaves the position
        // unchanged.
        if (direction == CarLogic.CarDirection.TopRight || direction == CarLogic.CarDirection.TopLeft)
        {
            (transform as RectTransform).anchoredPosition = new Vector2(_position.x, _position.y);
        }
        else if (direction == CarLogic.CarDirection.DawnLeft || direction == CarLogic.CarDirection.DawnRight)
        {
            (transform as RectTransform).anchoredPosition = new Vector2(-1f * _position.x, -1f * _position.y);
        }

        ColliderComponent.convex = true;
    }

    public void SetBounds(Vector2 position, Vector2 size, float angle)
    {
        var rt = transform as RectTransform;

        Vector3 rotation = rt.localRotation.eulerAngles;
        Vector3 newRotation = new Vector3(rotation.x, rotation.y, angle);
        rt.localRotation = Quaternion.Euler(newRotation);

        // The new magnitudes keep the existing signs of the offset and scale, so later direction
        // flips still work and a car facing down keeps its mirrored offset.
        _position = new Vector2(Mathf.Sign(_position.x) * position.x, Mathf.Sign(_position.y) * position.y);
        rt.anchoredPosition = new Vector2(Mathf.Sign(rt.anchoredPosition.x) * position.x, Mathf.Sign(rt.anchoredPosition.y) * position.y);

        Vector3 scale = rt.localScale;
        // For example, current scale (-1, 1) with size (2, 3) gives (-2, 3), so the mirror
        // survives the resize.
        Vector3 newScale = new Vector3(Mathf.Sign(scale.x) * size.x, Mathf.Sign(scale.y) * size.y, scale.z);
        rt.localScale = newScale;

        ColliderComponent.convex = true;
    }

    void Update()
    {
        if (!DisableAfterInitialization)
        {
            return;
        }

        if (Singleton<CitizenController>.Instance.InitializationTime)
        {
            ColliderComponent.enabled = true;
        }
        else
        {
            ColliderComponent.enabled = false;
        }
    }
}
