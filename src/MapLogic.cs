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
    public VehicleShopScreen shopPrefab;

    [HideInInspector]
    public bool isCarMoving = false;

    private int _currentLevel = -1;
    private VehicleShopScreen _shop;

    /// <summary>
    /// The player's level; cells.Length means past the last level. The map keeps its own count,
    /// taken from the player's row once the row has loaded.
    /// </summary>
    public int currentLevel
    {
        get
        {
            if (_currentLevel < 0 && ParseManager.user.isDataLoaded)
            {
                _currentLevel = ParseManager.user.GetData<int>("gameplayLevel");
            }
            return Math.Max(_currentLevel, 0);
        }
        set { _currentLevel = value; }
    }

    /// <summary>
    /// The music and the pedestrians start when the map first shows, as they do again after each
    /// level (the sound manager, made before the map, has started; the frame's wait lets the
    /// citizens' Start collect the waypoints first). The shop's badge shows the new vehicles once
    /// the player's data has loaded.
    /// </summary>
    IEnumerator Start()
    {
        SoundManager.PlaySound(SoundClip.MapMusic, true, true, 1f);
        yield return null;
        StartCitizens();
        while (!ParseManager.user.isDataLoaded)
        {
            yield return null;
        }
        ShowShopNewItems(VehicleDatabase.instance.NewItemsCount());
    }

    private void StartCitizens()
    {
        Singleton<CitizenController>.Instance.InitializationTime = true;
        StartCoroutine(FindObjectOfType<MapAdapter>().CitizensInitialization());
    }

    /// <summary>
    /// The shop builds its rows afresh on each showing, so each opening gets a new one.
    /// </summary>
    public void OnShopPressed()
    {
        if (_shop != null)
        {
            Destroy(_shop.gameObject);
        }
        _shop = Instantiate(shopPrefab);
        _shop.Show(true);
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
    /// Back from a failed level, the map shows the player's car again and the pedestrians walk.
    /// </summary>
    public void OnLevelFailed()
    {
        Singleton<MapScroller>.Instance.ScrollTo(playerCar.transform, null);
        StartCitizens();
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
