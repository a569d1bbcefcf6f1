/*
 * These tests check the vehicle shop and vehicle-related popups: ordering and new-item badges in
 * the shop, the layout variants of the vehicle popup, weekly ranking trophies and rewards, sharing
 * snapshots to Facebook and the share utility, and thumbnail cycling after a recording. Popups
 * take their data from static fields set before Show, so tests fill those fields first. Scene
 * lookups include inactive objects, because most popups start hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class VehicleTests
{
    /// <summary>
    /// Builds the scene, waits for user data, and returns the first component of type T found
    /// anywhere in the scene.
    /// </summary>
    static T Scene<T>()
    {
        GameScene.Build();
        Assert.True(EngineHost.RunUntil(() => ParseManager.user.isDataLoaded, 5));
        return Find<T>();
    }

    /// <summary>
    /// Searches each root, inactive children included, and fails if no root holds a T.
    /// </summary>
    static T Find<T>() => SceneManager.GetActiveScene().GetRootGameObjects().Select(g => g.GetComponentInChildren<T>(true)).First(c => c != null);

    /// <summary>
    /// Lists the shop's category rows by their labels, in list order.
    /// </summary>
    static string Rows(VehicleShopScreen shop) => string.Join(",", shop.list.GetComponentsInChildren<VehicleCategory>().Select(c => c.nameLabel.TextComponent.text));

    /// <summary>
    /// Sets the static fields that VehiclePopup reads when it is shown; captionText "C" lets the
    /// tests see whether the caption is used.
    /// </summary>
    static void SetVehicle(VehiclePopup.ShowType type, string id)
    {
        VehiclePopup.showType = type;
        VehiclePopup.vehicleEntry = VehicleDatabase.instance.GetVehicleWithId(id);
        VehiclePopup.vehicleImage = Resources.Load<Sprite>("Vehicles/" + id);
        VehiclePopup.captionText = "C";
    }

    static VehicleShopScreen OpenShop(MapLogic map)
    {
        map.OnShopPressed();
        return Object.FindObjectOfType<VehicleShopScreen>();
    }

    [Fact]
    public void ShopShowsRowsPinnedAndHideUpdatesTheBadge()
    {
        var map = Scene<MapLogic>();
        // With nothing seen yet, the badge counts the 5 vehicles as new.
        Assert.True(EngineHost.RunUntil(() => map.shopNewItemsBadge.activeSelf, 1));
        Assert.Equal("5", map.shopNewItemsText.text);
        ParseManager.user.SetData("seenVehicles", new List<object> { "a_car", "a_taxi", "a_truck" });

        var shop = OpenShop(map);
        // The cars are marked seen, so the aircraft row with new items is moved to the top.
        Assert.Equal("Aircraft,Cars", Rows(shop));
        var items = shop.GetComponentsInChildren<VehicleItem>();
        Assert.Equal("a_hotairballoon,a_spaceship,a_car,a_taxi,a_truck", string.Join(",", items.Select(i => i.id)));
        // Only the two aircraft, which were never seen, show the new badge.
        Assert.Equal(new[] { true, true, false, false, false }, items.Select(i => i.newBadge.activeSelf));
        var list = (RectTransform)shop.list.transform;
        Assert.Equal(200, list.sizeDelta.y);

        EngineHost.Frame();
        // During the first frames the list is held at the top, so a scroll to 40 is pulled back to
        // 0 until the scroller is enabled.
        list.anchoredPosition = new Vector2(0, 40);
        EngineHost.Frame();
        Assert.Equal(0, list.anchoredPosition.y);
        Assert.True(EngineHost.RunUntil(() => shop.scroller.enabled, 1));
        list.anchoredPosition = new Vector2(0, 40);
        EngineHost.Frame();
        Assert.Equal(40, list.anchoredPosition.y);

        shop.OnPurchaseComplete("a_taxi");
        // The purchase unlocks only the bought vehicle.
        Assert.Equal(new[] { "a_taxi" }, items.Where(i => !i.lockIcon.activeSelf).Select(i => i.id));
        shop.Hide();
        // Hiding the shop marks every vehicle as seen, so the badge goes away and the rows fall
        // back to their plain order with Cars first.
        Assert.False(map.shopNewItemsBadge.activeSelf);
        Assert.Equal("Cars,Aircraft", Rows(OpenShop(map)));
        Assert.Empty(Debug.Errors);
    }

    /// <summary>
    /// Case 1: all seen, so rows follow the order given. Case 2: Aircraft is missing from the order
    /// and is placed before Cars. Case 3: only aircraft are seen, so the new cars row leads.
    /// </summary>
    [Theory]
    [InlineData("Aircraft,Cars", "cars,aircraft", "Aircraft,Cars")]
    [InlineData("Cars", "cars,aircraft", "Aircraft,Cars")]
    [InlineData("Aircraft,Cars", "aircraft", "Cars,Aircraft")]
    public void ShopOrdersRowsByCategoryOrderWithNewRowsFirst(string order, string seen, string rows)
    {
        var map = Scene<MapLogic>();
        map.shopPrefab.categoryOrder = order.Split(',');
        ParseManager.user.SetData("seenVehicles", seen.Split(',').SelectMany(VehicleDatabase.instance.GetVehiclesForCategory).Select(v => (object)v.id).ToList());
        Assert.Equal(rows, Rows(OpenShop(map)));
    }

    [Theory]
    [InlineData(VehiclePopup.ShowType.Added, "a_hotairballoon", "Vehicle added", "C")]
    [InlineData(VehiclePopup.ShowType.Locked, "a_spaceship", "Vehicle locked", "")]
    [InlineData(VehiclePopup.ShowType.Unlocked, "a_car", "Vehicle unlocked", "C")]
    public void VehiclePopupShowsTheLayoutOfItsType(VehiclePopup.ShowType type, string id, string title, string caption)
    {
        var popup = Scene<VehiclePopup>();
        SetVehicle(type, id);
        popup.Show(true);

        // Added and Locked use the big layout and Unlocked the small one; Locked leaves the
        // caption empty.
        bool big = type != VehiclePopup.ShowType.Unlocked;
        Assert.Equal(big, popup.bigRoot.gameObject.activeSelf);
        Assert.Equal(!big, popup.smallRoot.gameObject.activeSelf);
        Assert.Equal(caption, (big ? popup.bigCaption : popup.smallCaption).text);
        Assert.Same(VehiclePopup.vehicleImage, (big ? popup.bigImage : popup.smallImage).sprite);
        Assert.Equal(title, popup.titleLabel.TextComponent.text);
        // Only the balloon and the spaceship get a shadow, drawn from the entry's imageShadowDown
        // sprite.
        Assert.Equal(id == "a_hotairballoon", popup.BalloonShadow.gameObject.activeSelf);
        Assert.Equal(id == "a_spaceship", popup.SpaceshipShadow.gameObject.activeSelf);
        Assert.Same(VehiclePopup.vehicleEntry.imageShadowDown, (id == "a_hotairballoon" ? popup.BalloonShadow : popup.SpaceshipShadow).sprite);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void WeeklyRankingShowsTheTrophyAndGrantsTheRewardOnce(int place)
    {
        var popup = Scene<WeeklyRankingPopup>();
        WeeklyRankingPopup.Position = place;
        WeeklyRankingPopup.Reward = 50;
        popup.Show(true);
        // Places 1 to 3 select the matching trophy sprite and text by index place - 1.
        Assert.Same(new[] { popup.Trophy1, popup.Trophy2, popup.Trophy3 }[place - 1], popup.TrophyImage.sprite);
        Assert.Equal(new[] { popup.TrophyText1, popup.TrophyText2, popup.TrophyText3 }[place - 1], popup.TrophyDesc.text);
        // The reward counter starts at 0 and counts up to 50 over about two seconds.
        Assert.Equal("0", popup.RewardSign.text);

        EngineHost.Run(1);
        Assert.InRange(int.Parse(popup.RewardSign.text), 1, 49);
        Assert.True(EngineHost.RunUntil(() => popup.RewardSign.text == "50", 2));
        // Showing the popup a second time adds no second reward: the pending coins released total
        // 50.
        popup.Show(true);
        EngineHost.Run(1);
        StoreController.ReleasePending(0);
        Assert.Equal(50, StoreController.Coins);
    }

    [Theory]
    [InlineData(4)]
    public void WeeklyRankingOutsideTheTopThreeShowsNothing(int place)
    {
        var popup = Scene<WeeklyRankingPopup>();
        WeeklyRankingPopup.Position = place;
        WeeklyRankingPopup.Reward = 50;
        popup.Show(true);
        EngineHost.Run(1);
        // For a place outside the top three the popup switches itself off and grants no coins.
        Assert.False(popup.gameObject.activeSelf);
        StoreController.ReleasePending(0);
        Assert.Equal(0, StoreController.Coins);
    }

    [Fact]
    public void PopupsShareSnapshotsAndTheirSpriteCropped()
    {
        var weekly = Scene<WeeklyRankingPopup>();
        var vehicle = Find<VehiclePopup>();
        // Logs in a fake Facebook user so that shared images are posted to that user's photos.
        FB.LogIn("u1");
        var photos = FB.Entries("u1/photos");
        var shared = SPShareUtility.Shared;
        SetVehicle(VehiclePopup.ShowType.Unlocked, "a_hotairballoon");
        WeeklyRankingPopup.Position = 3;
        weekly.Show(true);
        vehicle.gameObject.SetActive(true);

        // The vehicle shares to Facebook photos and the weekly ranking through SPShareUtility;
        // both first build a snapshot object with their own title and icon.
        vehicle.OnSharePressed();
        weekly.OnSharePressed();
        var shot = Object.FindObjectOfType<VehicleSnapshot>();
        Assert.Equal("Hot air balloon", shot.titleText.text);
        // The vehicle icon in the snapshot is scaled down to 0.8.
        Assert.Equal(0.8f, shot.iconImage.transform.localScale.x);
        var trophy = Object.FindObjectOfType<WeeklyRankingSnapshot>();
        Assert.Equal("Place 3 this week", trophy.titleText.text);
        Assert.Same(weekly.Trophy3, trophy.iconImage.sprite);
        Assert.True(EngineHost.RunUntil(() => photos.Count + shared.Count == 2, 1));
        Assert.Equal("Vehicle unlocked|I just unlocked a new vehicle!", photos[0]["caption"] + "|" + photos[0]["message"]);
        Assert.Equal("Weekly ranking!|I made the top 3 this week!", shared[0].caption + "|" + shared[0].message);
        EngineHost.Frame();
        // Both snapshot objects are destroyed after the share, so Unity's null check treats them
        // as false.
        Assert.False(shot || trophy);

        var texture = new Texture2D(4, 2, TextureFormat.ARGB32, false);
        // Pixel i gets red value i; SetPixels32 fills rows from the bottom, so the 4x2 texture
        // holds indices 0 to 3 in row 0 and 4 to 7 in row 1.
        var colors = Enumerable.Range(0, 8).Select(i => new Color32((byte)i, 0, 0, 255)).ToArray();
        texture.SetPixels32(0, 0, 4, 2, colors);
        // The sprite covers x 2 to 3 and y 0 to 1 of that texture.
        weekly.TrophyImage.sprite = VehiclePopup.vehicleImage = Sprite.Create(texture, new Rect(2, 0, 2, 2), Vector2.zero);
        weekly.StartCoroutine(weekly.TextureFromSprite());
        vehicle.StartCoroutine(vehicle.TextureFromSprite());
        Assert.True(EngineHost.RunUntil(() => photos.Count + shared.Count == 4, 1));
        // The cropped texture must hold only the sprite's pixels, indices 2, 3, 6 and 7, not the
        // whole texture.
        var expected = new[] { colors[2], colors[3], colors[6], colors[7] };
        Assert.Equal("Achievement Unlocked!", shared[1].caption);
        Assert.Equal(expected, shared[1].texture.GetPixels32());
        Assert.Equal("Vehicle Unlocked!", photos[1]["caption"]);
        Assert.Equal(expected, ((Texture2D)photos[1]["image"]).GetPixels32());
    }

    /// <summary>
    /// A 160x120 thumbnail is cut to a 120-pixel square centred at x (160 - 120) / 2 = 20. A 90x160
    /// one is cut to a 90-pixel square at y (160 - 90) / 2 = 35.
    /// </summary>
    [Theory]
    [InlineData(160, 120, 20, 0, 120)]
    [InlineData(90, 160, 0, 35, 90)]
    public void ThumbnailsCycleAsCentredSquares(int width, int height, int x, int y, int side)
    {
        var display = Scene<EveryplayThumbnailDisplay>();
        var thumbnails = Find<EveryplayThumbnails>();
        thumbnails.thumbnailWidth = width;
        thumbnails.thumbnailHeight = height;
        // A start and stop of recording makes the thumbnails available to the display.
        Everyplay.StartRecording();
        Everyplay.StopRecording();
        display.Interval = 0.2f;
        display.TransitionTime = 0.1f;
        display.transform.parent.gameObject.SetActive(true);

        var textures = thumbnails.thumbnailTextures;
        // The display shows thumbnail 0 underneath and fades thumbnail 1 over it.
        Assert.Same(textures[0], display.Underlay.sprite.texture);
        Assert.Same(textures[1], display.Overlay.sprite.texture);
        Assert.Equal(new Rect(x, y, side, side), display.Overlay.sprite.rect);
        // Stepping every 0.2 seconds, the underlay reaches thumbnail 3 while the overlay wraps
        // round to 0.
        Assert.True(EngineHost.RunUntil(() => display.Underlay.sprite.texture == textures[3], 1.5f));
        Assert.Same(textures[0], display.Overlay.sprite.texture);
        display.gameObject.SetActive(false);
        // Re-enabling the display restarts the cycle, so after 0.35 seconds, one step in,
        // thumbnail 1 is underneath.
        display.gameObject.SetActive(true);
        EngineHost.Run(0.35f);
        Assert.Same(textures[1], display.Underlay.sprite.texture);
    }
}
