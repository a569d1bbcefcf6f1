using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScene
{
    static void BuildMap()
    {
        var camera = Add<Camera>(Make("Main Camera"));
        camera.tag = "MainCamera";
        camera.orthographicSize = 5f;

        var mapObject = Make("Map");
        var adapter = Add<MapAdapter>(mapObject);
        Add<GraphicRaycaster>(mapObject);
        var screen = Make("Screen", mapObject);

        var content = Make("Content", mapObject);
        var map = Add<MapLogic>(content);
        Object.FindObjectOfType<ChallengeController>().Map = map;
        map.cells = new Cell[167];
        for (int i = 0; i < map.cells.Length; i++)
        {
            map.cells[i] = Add<Cell>(Make("Cell" + i, content));
            map.cells[i].transform.position = new Vector3(i % 2 == 0 ? -1.5f : 1.5f, i * 1.2f, 0f);
        }
        map.objectsRoot = Make("Objects", content).transform;
        map.playerCar = MapCar("PlayerCar", map.objectsRoot.gameObject);
        var locations = Add<MapLocationManager>(Make("MapLocationManager", mapObject));
        locations.map = map;
        locations.friendCars = new CarLogic[4];
        for (int i = 0; i < locations.friendCars.Length; i++)
        {
            locations.friendCars[i] = MapCar("FriendCar" + i, map.objectsRoot.gameObject);
            locations.friendCars[i].gameObject.SetActive(false);
        }
        var scroller = Add<MapScroller>(mapObject);
        scroller.content = (RectTransform)content.transform;

        map.scaler = Add<MapScaler>(Make("Bars", mapObject));
        map.scaler.currentTopBar = Make("TopBar", map.scaler.gameObject);
        Add<Image>(map.scaler.currentTopBar);
        map.scaler.currentBottomBar = Make("BottomBar", map.scaler.gameObject);
        Add<Image>(map.scaler.currentBottomBar);
        Add<Button>(Make("Shop", map.scaler.currentBottomBar));
        map.shopNewItemsBadge = Make("ShopBadge", map.scaler.currentBottomBar);
        Add<Image>(map.shopNewItemsBadge);
        map.shopNewItemsText = Add<Text>(Make("Count", map.shopNewItemsBadge));
        map.shopNewItemsBadge.SetActive(false);

        adapter.adController = Add<AdController>(Make("Ads", mapObject));
        adapter.buttons = new Button[2];
        adapter.buttons[0] = Add<Button>(Make("AdminMoveToEnd", mapObject));
        adapter.buttons[1] = Add<Button>(Make("AdminSnow", mapObject));
        foreach (var button in adapter.buttons)
        {
            button.gameObject.SetActive(false);
        }

        var everyplay = Make("Everyplay", mapObject);
        Add<EveryplayController>(everyplay);
        Add<EveryplayThumbnails>(everyplay);
        var thumbnails = Add<EveryplayThumbnailDisplay>(Make("Thumbnails", everyplay));
        thumbnails.Underlay = Add<Image>(Make("Underlay", thumbnails.gameObject));
        thumbnails.Overlay = Add<Image>(Make("Overlay", thumbnails.gameObject));

        var citizens = Make("Citizens", content);
        var controller = Add<CitizenController>(citizens);
        controller.ScreenObject = (RectTransform)screen.transform;
        var pool = Add<CitizenPool>(citizens);
        for (int i = 0; i < 6; i++)
        {
            pool.Prefabs.Add(CitizenPrefab("Citizen" + i, i % 2 == 0));
        }
        MapWaypoints(content);
    }

    static CarLogic MapCar(string name, GameObject parent)
    {
        var go = Make(name, parent);
        var car = Add<CarLogic>(go);
        car.CarImage = Add<Image>(Make("Car", go));
        car.FlyImage = Add<Image>(Make("Fly", go));
        car.FlyImage.transform.localPosition = new Vector3(0f, 1f, 0f);
        var collider = Make("Collider", car.CarImage.gameObject);
        ((RectTransform)collider.transform).anchoredPosition = new Vector2(0.2f, 0.1f);
        Add<MeshCollider>(collider);
        car.CarCollider = Add<CarCollideCitizen>(collider);
        car.CarCollider.NegativeScale = true;
        return car;
    }

    static Citizen CitizenPrefab(string name, bool twoFrames)
    {
        var go = Make(name);
        Add<Image>(go);
        Add<Animator>(go);
        Add<BoxCollider>(go);
        var citizen = Add<Citizen>(go);
        citizen.TwoFrameAnimation = twoFrames;
        foreach (Citizen.AnimationState state in System.Enum.GetValues(typeof(Citizen.AnimationState)))
        {
            citizen.CitizenAnimationMap.Add(new Citizen.AnimationMapState { State = state, StateSprite = Blank("Citizens/" + name + state) });
        }
        go.SetActive(false);
        return citizen;
    }

    /// <summary>
    /// Two sidewalks along the road, crossing it every fourth step; their ends are spawn points.
    /// </summary>
    static void MapWaypoints(GameObject content)
    {
        var root = Make("Waypoints", content);
        var left = new List<CitizenWaypoint>();
        var right = new List<CitizenWaypoint>();
        for (int i = 0; i < 12; i++)
        {
            left.Add(Waypoint("Left" + i, root, -3f, i * 2f - 4f, i == 0 || i == 11));
            right.Add(Waypoint("Right" + i, root, 3f, i * 2f - 4f, i == 0 || i == 11));
            if (i > 0)
            {
                left[i - 1].ConnectedWaypoints.Add(left[i]);
                right[i].ConnectedWaypoints.Add(right[i - 1]);
            }
            if (i % 4 == 2)
            {
                left[i].ConnectedWaypoints.Add(right[i]);
            }
        }
    }

    static CitizenWaypoint Waypoint(string name, GameObject parent, float x, float y, bool canSpawn)
    {
        var waypoint = Add<CitizenWaypoint>(Make(name, parent));
        waypoint.transform.position = new Vector3(x, y, 0f);
        waypoint.CanSpawn = canSpawn;
        return waypoint;
    }
}
