/*
 * These tests check scene UI behaviour: button press and release sounds, saved sound settings,
 * muting, fades, small scene helpers, the click-outside catcher, input lock on focus loss, cursor
 * switching, and the popup manager's one-at-a-time rule. Sound tests build the scene through a
 * helper that seeds saved settings during the reset. They then observe only sources that are
 * playing at a volume above zero, so a muted source counts as silent. Popup tests build a fresh
 * scene and check the active popup, the blackout and the gates that decide whether another popup
 * or challenge may be shown.
 */
using System;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PopupAndUiTests
{
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>
    /// Builds a scene whose SoundManager reads the given saved music and effects settings; -1
    /// leaves a setting unsaved so its default applies. The settings are written in the reset
    /// handler, before the scene reads them.
    /// </summary>
    static SoundManager Sound(int music = -1, int effects = -1)
    {
        Action saved = () =>
        {
            if (music >= 0) PlayerPrefs.SetInt("musicSettings", music);
            if (effects >= 0) PlayerPrefs.SetInt("effectSettings", effects);
        };
        EngineHost.Resetting += saved;
        try { GameScene.Build(); }
        finally { EngineHost.Resetting -= saved; }
        // One frame lets the sound manager start map music, which is stopped at once so each test
        // begins in silence.
        EngineHost.Frame();
        SoundManager.StopSound(SoundClip.MapMusic);
        return Find<SoundManager>();
    }

    /// <summary>
    /// Lists, sorted and comma-separated, the clips that are playing audibly; a source muted to
    /// volume 0 is left out even while it plays.
    /// </summary>
    static string Heard(SoundManager sm) => string.Join(",", sm.sources.Where(s => s.isPlaying && s.volume > 0).Select(s => s.clip.name).OrderBy(n => n));

    static PopupManager Popups()
    {
        GameScene.Build();
        EngineHost.Frame();
        return Find<PopupManager>();
    }

    [Fact]
    public void ButtonsPlayPressAfterAHoldAndReleaseOnceEach()
    {
        var sm = Sound();
        var avatar = Find<MapExtraAvatar>();
        Find<AddSoundToButtons>().AddSoundToAllButtons();
        // Exactly one catcher sits on the avatar after the pass, so each press produces one set of
        // sounds.
        var catcher = Assert.Single(avatar.GetComponents<PressReleaseCatcher>());
        // A press is not heard immediately; the press sound follows only once the pointer has been
        // held for a moment, within 0.2 seconds.
        catcher.OnPointerDown(new PointerEventData(null));
        Assert.Equal("", Heard(sm));
        Assert.True(EngineHost.RunUntil(() => Heard(sm) == "ItemPress", 0.2f));
        catcher.OnPointerUp(new PointerEventData(null));
        // Releasing adds the release sound once, next to the press sound that is still playing.
        Assert.Equal("ItemPress,ItemRelease", Heard(sm));
    }

    /// <summary>
    /// A 0.05-second tap is released before the press sound starts, so only the release plays. A
    /// 0.2-second hold that ends in a drag plays the press but no release. A non-interactable
    /// button plays nothing.
    /// </summary>
    [Theory]
    [InlineData(true, true, false, 0.05f, "ItemRelease")]
    [InlineData(true, true, true, 0.2f, "ItemPress")]
    [InlineData(false, true, false, 0.2f, "")]
    public void QuickTapsDragsAndLockedButtonsPlayLess(bool interactable, bool enabled, bool dragged, float hold, string heard)
    {
        var sm = Sound();
        var button = Find<MapExtraAvatar>().ButtonComponent;
        button.interactable = interactable;
        button.enabled = enabled;
        var catcher = button.GetComponent<PressReleaseCatcher>();
        catcher.OnPointerDown(new PointerEventData(null));
        EngineHost.Run(hold);
        catcher.OnPointerUp(new PointerEventData(null) { dragging = dragged });
        // Waits past the hold delay so that a press sound scheduled late would still be caught.
        EngineHost.Run(0.2f);
        Assert.Equal(heard, Heard(sm));
    }

    /// <summary>
    /// Unsaved settings default to both on. Music 0 with effects 1 leaves only the effect, and
    /// music 1 with effects 0 leaves only the music.
    /// </summary>
    [Theory]
    [InlineData(-1, -1, "ItemPress,MapMusic")]
    [InlineData(0, 1, "ItemPress")]
    [InlineData(1, 0, "MapMusic")]
    public void SavedSettingsChooseWhatPlaysAndMuteAllSilencesIt(int music, int effects, string heard)
    {
        var sm = Sound(music, effects);
        SoundManager.PlaySound(SoundClip.MapMusic, true);
        SoundManager.PlaySound(SoundClip.ItemPress);
        Assert.Equal(heard, Heard(sm));
        // muteAll silences what is playing, and clearing it restores exactly the earlier set.
        SoundManager.muteAll = true;
        Assert.Equal("", Heard(sm));
        SoundManager.muteAll = false;
        Assert.Equal(heard, Heard(sm));
        SoundManager.muteAll = true;
        // While muted, a newly played sound is not heard either.
        SoundManager.PlaySound(SoundClip.ItemRelease);
        Assert.Equal("", Heard(sm));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TurningMusicOnRestartsMapMusicOnlyOnTheMap(bool inGameplay)
    {
        var sm = Sound();
        var gm = GameplayManager.instance;
        // Putting the gameplay layout in front means the toggle below must not bring the map music
        // back.
        if (inGameplay) gm.layoutManger.currentLayout = gm.gameplayLayout;
        SoundManager.playMusic = false;
        SoundManager.playMusic = true;
        // Toggling music off and on restarts the map music after a short delay, within 0.6
        // seconds, but only while the map is shown.
        EngineHost.Run(0.6f);
        Assert.Equal(inGameplay ? "" : "MapMusic", Heard(sm));
    }

    [Fact]
    public void FadesRampTheVolumeAndAFadedStopRestoresIt()
    {
        var sm = Sound();
        SoundManager.PlaySound(SoundClip.MapMusic, true, true);
        var music = sm.sources.Single(s => s.isPlaying);
        // A faded start begins at volume 0 and ramps to 1 within 0.6 seconds.
        Assert.Equal(0f, music.volume);
        Assert.True(EngineHost.RunUntil(() => music.volume == 1f, 0.6f));
        SoundManager.StopSound(SoundClip.MapMusic, true);
        EngineHost.Run(0.3f);
        // Halfway through a faded stop the source still plays at a reduced volume. Once it stops,
        // its volume is reset to 1 so that later plays on that source are not left quiet.
        Assert.True(music.isPlaying && music.volume < 1f);
        Assert.True(EngineHost.RunUntil(() => !music.isPlaying, 0.3f));
        Assert.Equal(1f, music.volume);
    }

    [Fact]
    public void SceneUiBehavioursScaleSpinSortDrawAndOpenTheProfile()
    {
        GameScene.Build();
        // A popup scale of 1.2 makes the main menu scaler shrink its objects to 0.882.
        Find<LayoutManager>().popupScale = 1.2f;
        // A second player row, matched to the extra avatar by its Facebook id, supplies the level
        // that the profile popup shows.
        new ParseObject(BackendManager.USER_DATA_TABLE_KEY) { ["playerFacebookId"] = "extra_avatar", ["gameplayLevel"] = 12 }.SaveAsync();
        EngineHost.Run(1);
        Assert.All(Find<MainMenuScaler>().ObjectsToScale, r => Assert.Equal(0.882f, r.localScale.x, 3));
        // After one second of engine time the Rotate component has turned the object to 100
        // degrees about y.
        Assert.Equal(100f, Find<Rotate>().transform.eulerAngles.y, 1);
        var order = Find<ParticleSystemOrder>();
        order.zOrder = 3;
        // The new zOrder reaches the renderer's sorting order on the next frame.
        EngineHost.Frame();
        Assert.Equal(3, order.GetComponent<Renderer>().sortingOrder);
        EngineHost.DrawGUI();
        Assert.Equal(1, Find<Reporter>().drawCount);
        QualityChanger.SetQuality(2);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        // Pressing the avatar opens its profile as the active popup, and the level text fills in
        // once the row is read.
        EngineHost.OnMain(Find<MapExtraAvatar>().OnItemPressed);
        var profile = Find<ProfilePopup>();
        Assert.Same(profile, Find<PopupManager>().activePopup);
        Assert.True(EngineHost.RunUntil(() => profile.levelText.text == "12", 1));
    }

    /// <summary>
    /// The bounding image is moved to (500, 500), so a release there is inside it and not reported.
    /// A left-button release (0) at (10, 10) is outside and is reported, while a right-button
    /// release (1) there is ignored.
    /// </summary>
    [Theory]
    [InlineData(0, 500f, false)]
    [InlineData(0, 10f, true)]
    [InlineData(1, 10f, false)]
    public void ClickCatcherReportsLeftReleasesOutsideItsImages(int button, float at, bool reported)
    {
        GameScene.Build();
        EngineHost.Frame();
        int outside = 0;
        Find<ClickCatcher>().OnClickOutside = () => outside++;
        Find<ClickCatcher>().BoundingImages[0].transform.position = new Vector3(500f, 500f, 0f);
        Input.mousePosition = new Vector2(at, at);
        Input.SetMouseButtonUp(button);
        EngineHost.Run(0.1f);
        Assert.Equal(reported ? 1 : 0, outside);
    }

    [Fact]
    public void FocusLossLocksEverySelectableUntilTheDelayAfterTheLastReturn()
    {
        GameScene.Build();
        EngineHost.Frame();
        var all = Find<MapAdapter>().buttons.Append(Find<MapExtraAvatar>().ButtonComponent).ToArray();
        // Losing focus makes every map button and the avatar button non-interactable.
        EngineHost.ApplicationFocus(false);
        Assert.All(all, b => Assert.False(b.interactable));
        EngineHost.ApplicationFocus(true);
        EngineHost.Run(0.3f);
        // Focus is lost again 0.3 seconds after coming back, so the unlock delay must restart from
        // this later return.
        EngineHost.ApplicationFocus(false);
        EngineHost.ApplicationFocus(true);
        EngineHost.Run(0.4f);
        // 0.4 seconds after the last return the buttons are still locked, and they unlock within a
        // further 0.2, so the delay lies between 0.4 and 0.6 seconds.
        Assert.All(all, b => Assert.False(b.interactable));
        Assert.True(EngineHost.RunUntil(() => all.All(b => b.interactable), 0.2f));
    }

    [Theory]
    [InlineData("Map", "Button", "Cursors/grab")]
    [InlineData(null, null, "Cursors/grab")]
    public void CursorFollowsTheNearestTagOfTheHoveredObject(string tag, string parentTag, string cursor)
    {
        GameScene.Build();
        var bar = Find<MapScaler>().currentTopBar;
        if (tag != null) bar.tag = tag;
        if (parentTag != null) bar.transform.parent.gameObject.tag = parentTag;
        // The bar and the avatar are moved far apart, so each hover position hits only one of
        // them.
        bar.transform.position = new Vector3(5000f, 5000f, 0f);
        Find<MapExtraAvatar>().transform.position = new Vector3(-5000f, -5000f, 0f);
        Input.mousePosition = new Vector2(-5000f, -5000f);
        EngineHost.Frame();
        // Over an object with no matching tag, the default pointer cursor is used with its hotspot
        // at (7, 3).
        Assert.Equal(("Cursors/pointer", new Vector2(7f, 3f)), (Cursor.texture.name, Cursor.hotspot));
        Input.mousePosition = new Vector2(5000f, 5000f);
        EngineHost.Frame();
        // Whether the bar is tagged Map under a Button parent or left with its scene tags,
        // hovering it gives the grab cursor.
        Assert.Equal(cursor, Cursor.texture.name);
        UnityEngine.Object.Instantiate(Find<CursorSwitcher>().gameObject);
        EngineHost.Frame();
        // A second switcher is removed, so only one instance remains.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CursorSwitcher>());
    }

    [Fact]
    public void PopupShowOpensOnePopupAndHoldsBackOthersUntilHidden()
    {
        var pm = Popups();
        // The opened popup animates its scale up to this value.
        pm.layouts.popupScale = 1.2f;
        Assert.True(pm.CanDisplayPopup());
        pm.PopupShow(PopupType.Messages);
        var popup = pm.popups.Single(p => p.type == PopupType.Messages).popup;
        Assert.Same(popup, pm.activePopup);
        Assert.True(popup.gameObject.activeSelf && pm.blackout.activeSelf);
        // While a popup is open, CanDisplayPopup refuses further popups.
        Assert.False(pm.CanDisplayPopup());
        Assert.True(EngineHost.RunUntil(() => popup.transform.localScale.Equals(new Vector3(1.2f, 1.2f, 1.2f)), 0.5f));
        // The popup's text shows its type name.
        Assert.Equal("Messages", popup.GetComponentInChildren<Text>().text);
        popup.Hide();
        // Hiding the popup also hides the blackout and reopens both gates, for popups and for
        // challenges.
        Assert.False(popup.gameObject.activeSelf || pm.blackout.activeSelf);
        Assert.True(pm.CanDisplayPopup() && pm.CanReleaseChallenge());
        pm.layouts.currentLayout = GameplayManager.instance.gameplayLayout;
        // Challenges may be released only while the map is shown, not during gameplay.
        Assert.False(pm.CanReleaseChallenge());
        // AllowPopups is a static switch that blocks popups even when none is open.
        PopupManager.AllowPopups = false;
        Assert.False(pm.CanDisplayPopup());
    }

    /// <summary>
    /// Index 4 passed to PopupDisplay opens the hint shop.
    /// </summary>
    [Theory]
    [InlineData(4, "HintShop", "Hints")]
    public void PopupDisplayOpensTheShopInPlaceOfTheOpenPopup(int index, string shop, string text)
    {
        var pm = Popups();
        pm.PopupShow(PopupType.Congratulations);
        var first = pm.activePopup;
        pm.PopupDisplay(index);
        // Waits for the switch from the open popup to the shop to finish.
        EngineHost.Run(0.4f);
        Assert.Equal(shop, pm.activePopup.name);
        Assert.False(first.gameObject.activeSelf);
        Assert.Equal(text, pm.activePopup.GetComponentInChildren<Text>().text);
        // Hiding the replaced popup afterwards leaves the shop active and the blackout on.
        first.Hide();
        Assert.Equal(shop, pm.activePopup.name);
        Assert.True(pm.blackout.activeSelf);
    }
}
