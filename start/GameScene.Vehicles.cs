using Localization;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScene
{
    static void BuildVehicles()
    {
        var database = Add<VehicleDatabase>(Make("VehicleDatabase"));

        var shopObject = Make("VehicleShopScreen");
        var shop = Add<VehicleShopScreen>(shopObject);
        shop.vehiclesData = database;
        shop.scroller = Add<ScrollRect>(Make("Scroller", shopObject));
        shop.list = Add<GridLayoutGroup>(Make("List", shop.scroller.gameObject));
        shop.group = Add<ToggleGroup>(shopObject);
        shop.categories = new System.Collections.Generic.List<VehicleCategory>();
        shop.categoryOrder = new[] { "Cars", "Aircraft" };

        var item = Make("VehicleItem");
        var vehicleItem = Add<VehicleItem>(item);
        vehicleItem.image = Add<Image>(item);
        vehicleItem.toggle = Add<Toggle>(item);
        vehicleItem.newBadge = Make("New", item);
        vehicleItem.lockIcon = Make("Lock", item);
        item.SetActive(false);

        // The row prefab is active under an inactive holder, so its instances come out active as
        // from a prefab asset (the shop looks up their inner scroller among active children).
        var prefabs = Make("VehiclePrefabs");
        prefabs.SetActive(false);
        var categoryObject = Make("VehicleCategory", prefabs);
        var category = Add<VehicleCategory>(categoryObject);
        var label = Make("Name", categoryObject);
        Add<Text>(label);
        category.nameLabel = Add<LocalizedText>(label);
        category.scroller = Add<ScrollRectEx>(Make("Items", categoryObject));
        category.itemPrefab = item;
        shop.categoryPrefab = categoryObject;
        // Active at scale zero until shown: Show builds the rows before Popup.Show activates the
        // popup, and finds each row's inner scroller among active objects only.
        shopObject.transform.localScale = Vector3.zero;

        var vehicleObject = Make("VehiclePopup");
        var vehiclePopup = Add<VehiclePopup>(vehicleObject);
        var title = Make("Title", vehicleObject);
        Add<Text>(title);
        vehiclePopup.titleLabel = Add<LocalizedText>(title);
        vehiclePopup.smallRoot = (RectTransform)Make("Small", vehicleObject).transform;
        vehiclePopup.bigRoot = (RectTransform)Make("Big", vehicleObject).transform;
        vehiclePopup.smallCaption = Add<Text>(Make("Caption", vehiclePopup.smallRoot.gameObject));
        var smallText = Make("Text", vehiclePopup.smallRoot.gameObject);
        Add<Text>(smallText);
        vehiclePopup.smallText = Add<LocalizedText>(smallText);
        vehiclePopup.smallImage = Add<Image>(Make("Image", vehiclePopup.smallRoot.gameObject));
        vehiclePopup.bigCaption = Add<Text>(Make("Caption", vehiclePopup.bigRoot.gameObject));
        vehiclePopup.bigText = Add<Text>(Make("Text", vehiclePopup.bigRoot.gameObject));
        vehiclePopup.bigImage = Add<Image>(Make("Image", vehiclePopup.bigRoot.gameObject));
        vehiclePopup.shareIconIos = Add<Image>(Make("ShareIos", vehicleObject));
        vehiclePopup.shareIconAndroid = Add<Image>(Make("ShareAndroid", vehicleObject));
        vehiclePopup.shareIconWeb = Add<Image>(Make("ShareWeb", vehicleObject));
        vehiclePopup.shareButton = (RectTransform)Make("Share", vehicleObject).transform;
        vehiclePopup.RenderVehicleMaterial = new Material();
        vehiclePopup.SnapshotPrefab = VehicleSnapshotPrefab;
        vehiclePopup.BalloonShadow = Add<Image>(Make("BalloonShadow", vehicleObject));
        vehiclePopup.SpaceshipShadow = Add<Image>(Make("SpaceshipShadow", vehicleObject));
        vehiclePopup.BalloonShadow.gameObject.SetActive(false);
        vehiclePopup.SpaceshipShadow.gameObject.SetActive(false);
        vehicleObject.SetActive(false);

        var weeklyObject = Make("WeeklyRankingPopup");
        var weekly = Add<WeeklyRankingPopup>(weeklyObject);
        weekly.TrophyImage = Add<Image>(Make("Trophy", weeklyObject));
        weekly.TrophyDesc = Add<Text>(Make("Description", weeklyObject));
        weekly.RewardSign = Add<Text>(Make("Reward", weeklyObject));
        weekly.Trophy1 = Blank("Trophies/trophy1");
        weekly.Trophy2 = Blank("Trophies/trophy2");
        weekly.Trophy3 = Blank("Trophies/trophy3");
        weekly.TrophyText1 = "First place this week!";
        weekly.TrophyText2 = "Second place this week!";
        weekly.TrophyText3 = "Third place this week!";
        weekly.SnapshotPrefab = WeeklyRankingSnapshotPrefab;
        weekly.ShareRenderingMaterial = new Material();
        weekly.shareIconIos = Add<Image>(Make("ShareIos", weeklyObject));
        weekly.shareIconAndroid = Add<Image>(Make("ShareAndroid", weeklyObject));
        weekly.shareIconWeb = Add<Image>(Make("ShareWeb", weeklyObject));
        weeklyObject.SetActive(false);
    }
}
