using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vehicle on the map, the player's or another player's. Aircraft are drawn in the air by
/// FlyImage, other vehicles on the road by CarImage.
/// </summary>
public class CarLogic : MonoBehaviour
{
    public enum CarDirection
    {
        TopLeft,
        TopRight,
        DawnLeft,
        DawnRight
    }

    public Image CarImage;
    public Image FlyImage;
    public CarCollideCitizen CarCollider;

    public string selectedCar;
    /// <summary>
    /// ObjectId of the row of the player driving it; null while the car is unused.
    /// </summary>
    public string userId;
    public int level;
    public CarDirection direction;

    public bool IsAircraft
    {
        get
        {
            return VehicleDatabase.instance.GetVehiclesForCategory("aircraft").Any(v => v.id == selectedCar);
        }
    }

    public void SetVehicle(string vehicleId)
    {
        selectedCar = vehicleId;
        bool aircraft = IsAircraft;
        CarImage.gameObject.SetActive(!aircraft);
        FlyImage.gameObject.SetActive(aircraft);
        (aircraft ? FlyImage : CarImage).sprite = Resources.Load<Sprite>("Vehicles/" + vehicleId);
    }

    /// <summary>
    /// Turns the car towards a point of the map; its collider follows.
    /// </summary>
    public void LookAt(Vector3 target)
    {
        bool up = target.y > transform.position.y;
        bool left = target.x < transform.position.x;
        if (up)
        {
            direction = left ? CarDirection.TopLeft : CarDirection.TopRight;
        }
        else
        {
            direction = left ? CarDirection.DawnLeft : CarDirection.DawnRight;
        }
        CarCollider.SwitchCarDirection(direction);
    }
}
