using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;

/// <summary>
/// Puts the player's car and the cars of the friends and of the players met in challenges on the
/// cells of their levels. A level shows one car, the player's first.
/// </summary>
public class MapLocationManager : Singleton<MapLocationManager>
{
    public MapLogic map;
    public CarLogic[] friendCars;

    private IEnumerable<CarLogic> Cars
    {
        get { return new[] { map.playerCar }.Concat(friendCars).Where(c => c.userId != null); }
    }

    void Start()
    {
        StartCoroutine(PlaceWhenLoaded());
    }

    IEnumerator PlaceWhenLoaded()
    {
        while (!ParseManager.user.isDataLoaded || !VehicleDatabase.instance.areFriendsVehiclesLoaded)
        {
            yield return null;
        }
        UpdateLocations();
    }

    /// <summary>
    /// Null when no car stands on that level, as past the last one.
    /// </summary>
    public CarLogic GetCarLogicForLevel(int level)
    {
        return Cars.FirstOrDefault(c => c.level == level && level < map.cells.Length);
    }

    public CarLogic GetCarLogicForUser(string objectId)
    {
        return Cars.FirstOrDefault(c => c.userId == objectId);
    }

    public void UpdateLocations()
    {
        UpdatePlayerLocation();
        UpdateFriendsLocations();
    }

    /// <summary>
    /// A car driving to the next level is left to arrive by itself.
    /// </summary>
    public void UpdatePlayerLocation()
    {
        CarLogic car = map.playerCar;
        car.userId = ParseManager.user.userData.ObjectId;
        car.SetVehicle(ParseManager.user.GetSelectedVehicle());
        if (!map.isCarMoving)
        {
            map.PlaceCar(car, map.currentLevel);
            map.SortObjects();
        }
    }

    public void UpdateFriendsLocations()
    {
        // An opponent whose challenge result is still to be shown keeps the car where it stands,
        // so that the missile falls on the level the challenge started from.
        List<string> pending = Singleton<ChallengeController>.Instance.Manager.PendingOpponents;
        List<CarLogic> held = friendCars.Where(c => c.userId != null && pending.Contains(c.userId)).ToList();
        Queue<CarLogic> free = new Queue<CarLogic>(friendCars.Except(held));
        List<string> users = held.Select(c => c.userId).ToList();
        List<int> taken = held.Select(c => c.level).ToList();
        taken.Add(map.currentLevel);

        foreach (ParseObject row in VehicleDatabase.instance.GetDataForFriends().Concat(VehicleDatabase.instance.RandomPlayers))
        {
            int level = ParseManager.user.GetData<int>(row, "gameplayLevel");
            if (free.Count == 0)
            {
                break;
            }
            if (taken.Contains(level) || level >= map.cells.Length || users.Contains(row.ObjectId))
            {
                continue;
            }
            taken.Add(level);
            users.Add(row.ObjectId);
            CarLogic car = free.Dequeue();
            car.gameObject.SetActive(true);
            car.userId = row.ObjectId;
            car.SetVehicle(ParseManager.user.GetData<string>(row, "selectedVehicle"));
            map.PlaceCar(car, level);
        }

        foreach (CarLogic car in free)
        {
            car.userId = null;
            car.gameObject.SetActive(false);
        }
        map.SortObjects();
    }
}
