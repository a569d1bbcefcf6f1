using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map of levels: one cell per level, and the player's car on the cell of the player's level.
/// </summary>
public class MapLogic : MonoBehaviour
{
    public Cell[] cells;
    public CarLogic playerCar;
    public Transform objectsRoot;
    public MapScaler scaler;
    public GameObject shopNewItemsBadge;
    public Text shopNewItemsText;
    public float carMoveTime = 1.5f;

    [HideInInspector]
    public bool isCarMoving = false;

    /// <summary>
    /// The player's level, kept in the player's row; cells.Length means past the last level.
    /// </summary>
    public int currentLevel
    {
        get { return ParseManager.user.GetData<int>("gameplayLevel"); }
        set { ParseManager.user.SetData("gameplayLevel", value); }
    }

    /// <summary>
    /// The pedestrians come out when the map first shows, as they do again after each level; the
    /// frame's wait lets the citizens' Start collect the waypoints first.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        Singleton<CitizenController>.Instance.InitializationTime = true;
        yield return FindObjectOfType<MapAdapter>().CitizensInitialization();
    }

    /// <summary>
    /// The level changes at once; the car drives to the next cell and then calls onArrived.
    /// </summary>
    public void GoToTheNextLevel(MapAdapter.CarControlDelegate onArrived)
    {
        isCarMoving = true;
        currentLevel++;
        playerCar.level = currentLevel;

        Vector3 from = playerCar.transform.position;
        Vector3 to = cells[currentLevel].transform.position;
        playerCar.LookAt(to);
        DOTween.To(t => playerCar.transform.position = Vector3.Lerp(from, to, t), 0f, 1f, carMoveTime).OnComplete(() =>
        {
            PlaceCar(playerCar, playerCar.level);
            onArrived();
        });
    }

    /// <summary>
    /// Back from a failed level, the map shows the player's car again.
    /// </summary>
    public void OnLevelFailed()
    {
        Singleton<MapScroller>.Instance.ScrollTo(playerCar.transform, null);
    }

    public void ShowShopNewItems(int count)
    {
        shopNewItemsBadge.SetActive(count > 0);
        shopNewItemsText.text = count.ToString();
    }

    /// <summary>
    /// Puts a car on the cell of a level, facing the road to the next one. A level past the last
    /// one stands on the last cell.
    /// </summary>
    public void PlaceCar(CarLogic car, int level)
    {
        int cell = Math.Min(level, cells.Length - 1);
        Vector3 position = cells[cell].transform.position;
        car.level = level;
        car.transform.position = position;
        if (cell + 1 < cells.Length)
        {
            car.LookAt(cells[cell + 1].transform.position);
        }
        else
        {
            car.LookAt(position - (cells[cell - 1].transform.position - position));
        }
    }

    /// <summary>
    /// Later siblings draw over earlier ones, so the cars are ordered from the top of the map down
    /// and the lower ones draw in front.
    /// </summary>
    public void SortObjects()
    {
        foreach (CarLogic car in objectsRoot.GetComponentsInChildren<CarLogic>().OrderByDescending(c => c.transform.position.y))
        {
            car.transform.SetAsLastSibling();
        }
    }
}
