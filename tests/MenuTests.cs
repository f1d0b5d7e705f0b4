/*
 * Drives the menu scene as a player would and checks each screen: the 3D buttons that move the
 * menu camera between panels, the back key, the shop, the fruit balance and daily reward, the map
 * and hole pickers, lobby creation, settings and small helper scripts. Get finds objects by name.
 * Click and Press call the button handlers directly rather than through pointer events, so each
 * step takes effect at once. After each camera move, Go checks the animator's last trigger and
 * Menu3DButton.currentPanel together. Most tests start with Menu, which starts no master; the
 * tests that need one start it before creating their own client.
 */
using System;
using System.Linq;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using P = Menu3DButton.Panel;
using Object = UnityEngine.Object;

public class MenuTests : GameTest
{
    /// <summary>
    /// Searches the client controller, the lobby panel's parent canvas and the shop, in that order
    /// and including inactive children, and returns the first component of type T whose object has
    /// this name; First throws when nothing matches, and a name found under two roots resolves to
    /// the earlier root.
    /// </summary>
    static T Get<T>(string name) where T : Component =>
        new[] { MSFClientController.singleton.gameObject, LobbyPanelManager.singleton.transform.parent.gameObject, ShopManager.singleton.gameObject }
            .SelectMany(g => g.GetComponentsInChildren<T>(true)).First(c => c.name == name);
    /// <summary>
    /// Calls the 3D button's click handler directly with null event data, skipping raycasts and the
    /// event system.
    /// </summary>
    static void Click(string button) => Get<Menu3DButton>(button).OnPointerClick(null);
    /// <summary>
    /// Without under, the button is found by name as in Get; with under, path is looked up relative
    /// to that named transform, so it may hold a slash as in "Window/CreateButton". onClick.Invoke
    /// runs the listeners directly.
    /// </summary>
    static void Press(string path, string under = null) =>
        (under == null ? Get<Button>(path) : Get<Transform>(under).Find(path).GetComponent<Button>()).onClick.Invoke();
    /// <summary>
    /// The key press is read during the next frame, so one frame runs before the caller asserts.
    /// </summary>
    static void Escape() { Input.PressKey(KeyCode.Escape); EngineLoop.Frame(); }
    static Animator Camera3D => Kamera3DMenu.instance.animator;
    /// <summary>
    /// Starts the menu client as MenuAnn without waiting for a login and without starting a master.
    /// </summary>
    static void Menu() { Forget("MenuAnn"); Client("MenuAnn", false); }

    /// <summary>
    /// Trigger and panel are compared in one tuple so a failure shows both values.
    /// </summary>
    static void Go(string button, string trigger, P panel)
    {
        Click(button);
        Assert.Equal((trigger, panel), (Camera3D.lastTrigger, Menu3DButton.currentPanel));
    }

    [Fact]
    public void Menu3DButtonsMoveTheCameraOnlyFromTheirOwnPanel()
    {
        Menu();
        int before = Camera3D.triggers.Count;
        // From the main menu, the back button of another panel and a play-menu button must fire no
        // trigger, so the trigger count and the panel stay as before.
        Click("PlayBack");
        Click("Training");
        Assert.Equal((before, P.MainMenu), (Camera3D.triggers.Count, Menu3DButton.currentPanel));
        Go("Settings", "pohniNaSettings", P.Settings);
        Go("SettingsBack", "settingsToMenu", P.MainMenu);
        Go("Shop", "menuToShop", P.Shop);
        // Only while the shop is open does the balls canvas take raycasts; back in the main menu
        // it is off again.
        Assert.True(Kamera3DMenu.instance.canvasBalls.GetComponent<GraphicRaycaster>().enabled);
        Go("ShopBack", "shopToMenu", P.MainMenu);
        Assert.False(Kamera3DMenu.instance.canvasBalls.GetComponent<GraphicRaycaster>().enabled);
        Go("Highscores", "menuToHS", P.Statistics);
        Assert.True(StatisticsManager.instance.panel.activeSelf);
        Go("HighscoresBack", "HSToMenu", P.MainMenu);
        Go("Play", "menuToPlay", P.PlayMenu);
        Go("Training", "playToTraining", P.Training);
        // Entering training shows ALL on the hole button.
        Assert.Equal("ALL", HoleButtonOnEnable.HBOE.GetComponentInChildren<Text>().text);
        Go("TrainingBack", "trainingToMenu", P.PlayMenu);
        Go("Servers", "playToServers", P.Servers);
        Go("ServersBack", "serversToPlay", P.PlayMenu);
        Go("Duel", "playToDuel", P.Duel);
        // Exit is checked by its effect on the application instead of by a trigger.
        Click("Exit");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void OfflineGreysTheOnlineButtonsAndTheyDoNothing()
    {
        Forget("MenuOff");
        Master();
        // Set before the client starts, so the start-up dialog opens even with the master running.
        Application.internetReachability = NetworkReachability.NotReachable;
        Client("MenuOff", false);
        var box = LobbyPanelManager.singleton.dialogBox;
        Assert.True(Until(() => box.IsOpen));
        box.Click(2); // Play offline
        Go("Play", "menuToPlay", P.PlayMenu);
        // Both online buttons are clicked from the play menu; neither fires a trigger, so the last
        // trigger is still menuToPlay.
        Click("Duel");
        Click("Servers");
        Assert.Equal(("menuToPlay", P.PlayMenu), (Camera3D.lastTrigger, Menu3DButton.currentPanel));
        // Greyed here means a red channel of 0.5 in the material of the Duel label.
        Assert.Equal(0.5f, Get<Menu3DButton>("Duel").GetComponentInChildren<TextMesh>().GetComponent<MeshRenderer>().material.color.r);
    }

    [Fact]
    public void BackKeyClosesTheDialogFirstThenGoesBackOnePanelAndQuitsFromTheMainMenu()
    {
        Menu();
        var reward = Get<DailyRewardManager>("DailyReward");
        // The daily reward panel is open on a fresh start, and the first Escape closes it without
        // moving the camera: the trigger count stays 0.
        Assert.True(reward.rewardPanel.activeSelf);
        Escape();
        Assert.False(reward.rewardPanel.activeSelf);
        Assert.Equal((P.MainMenu, 0), (Menu3DButton.currentPanel, Camera3D.triggers.Count));
        Click("Play");
        Click("Duel");
        // From Duel, Escape goes back one panel to the play menu.
        Escape();
        Assert.Equal(("duelToPlay", P.PlayMenu), (Camera3D.lastTrigger, Menu3DButton.currentPanel));
        Click("Servers"); // no master: its dialog opens
        Assert.True(LobbyPanelManager.singleton.dialogBox.IsOpen);
        // With a dialog open, Escape closes only the dialog and leaves the panel on Servers; the
        // next Escape goes back.
        Escape();
        Assert.Equal((false, P.Servers), (LobbyPanelManager.singleton.dialogBox.IsOpen, Menu3DButton.currentPanel));
        Escape();
        Assert.Equal(("serversToPlay", P.PlayMenu), (Camera3D.lastTrigger, Menu3DButton.currentPanel));
        Escape();
        Assert.Equal(("playToMenu", P.MainMenu), (Camera3D.lastTrigger, Menu3DButton.currentPanel));
        // Escaping from the main menu opens the quit panel and shows an interstitial, counted by
        // ReklamySkript.interstitials.
        int ads = ReklamySkript.interstitials;
        Escape();
        Assert.Equal(("menuToQuit", P.Quit), (Camera3D.lastTrigger, Menu3DButton.currentPanel));
        Assert.True(ReklamySkript.interstitials > ads);
        Escape();
        Assert.Equal(("quitToMenu", P.MainMenu), (Camera3D.lastTrigger, Menu3DButton.currentPanel));
        // A further Escape opens the quit panel again, and its QuitBack button returns to the main
        // menu.
        Escape();
        Go("QuitBack", "quitToMenu", P.MainMenu);
    }

    [Fact]
    public void ShopShowsSavedStatesBuysWithFruitOnlyWhenItCoversTheCostAndSelects()
    {
        // Saved shop values: 2 marks the selected item and 1 an owned one, as the asserts below
        // show; items with no key are locked.
        PlayerPrefs.SetInt("defaultBall", 1);
        PlayerPrefs.SetInt("colorBallRed", 2);
        Menu();
        var red = Get<ShopElementsInit>("colorBallRed");
        var foot = Get<ShopElementsInit>("footballBall");
        var blue = Get<ShopElementsInit>("blueTrail");
        bool Sel(ShopElementsInit e) => e.selected.activeSelf;
        bool Locked(ShopElementsInit e) => e.locked.activeSelf;
        Assert.True(Sel(red) && !Locked(red));
        // defaultBall is owned (1) but not selected, because colorBallRed holds 2.
        Assert.False(Sel(Get<ShopElementsInit>("defaultBall")) || Locked(Get<ShopElementsInit>("defaultBall")));
        Assert.True(!Sel(foot) && Locked(foot) && !Sel(blue) && Locked(blue));
        // blueTrail's cost label shows 150, while the trail slot still has defaultTrail selected.
        Assert.Equal("150", blue.costText.text);
        Assert.True(Sel(Get<ShopElementsInit>("defaultTrail")));
        // Ball index 1 is colorBallRed, so the preview ball is red.
        Assert.Equal((1, Color.red), (LobbyInfo.myBallIndex, ShopManager.singleton.ball.GetComponent<Renderer>().material.color));

        // Clicking a locked item opens the unlock panel with its name and cost.
        foot.GetComponent<Button>().onClick.Invoke();
        var unlock = ShopManager.sUnlockPanel;
        Assert.Equal((true, "footballBall", "300"), (unlock.gameObject.activeSelf, unlock.nameText.text, unlock.costText.text));
        // The balance is the 50 paid by the daily reward at start, below the cost of 300, so
        // nothing is bought and the panel stays open.
        Press("BuyButton");
        Assert.Equal(("Not enough fruit", 0, 50), (unlock.messageText.text, PlayerPrefs.GetInt("footballBall"), CurrencyManager.Balance));
        Assert.True(Locked(foot));
        // 50 + 260 = 310 covers 300: the purchase closes the panel, saves footballBall as 1 and
        // leaves 310 - 300 = 10.
        CurrencyManager.AddFruits(260);
        Press("BuyButton");
        Assert.Equal((false, 1, 10), (unlock.gameObject.activeSelf, PlayerPrefs.GetInt("footballBall"), CurrencyManager.Balance));
        Assert.False(Locked(foot) || Sel(foot));

        // Clicking an owned item selects it: footballBall becomes 2 and colorBallRed, selected
        // before, drops back to 1.
        foot.GetComponent<Button>().onClick.Invoke();
        Assert.True(Sel(foot) && !Sel(red));
        Assert.Equal((2, 1), (PlayerPrefs.GetInt("footballBall"), PlayerPrefs.GetInt("colorBallRed")));
        var mat = ShopManager.singleton.ball.GetComponent<Renderer>().material;
        // Index 2 is footballBall; it is also written as the string "2" into the lobby properties,
        // and the preview shows its texture on white.
        Assert.Equal((2, "2", Color.white, "playerTextures/footballBall0"),
            (LobbyInfo.myBallIndex, LobbyInfo.properties[LobbyInfo.BALL_INDEX_PROPERTY], mat.color, mat.mainTexture.name));
    }

    [Fact]
    public void FruitBalanceShowsWhileTheMenuIsOpenAndAfterTheMenuIsLoadedAgain()
    {
        // Today's date as the reward day keeps the daily reward from adding to the 40 fruits.
        PlayerPrefs.SetString(PlayerPrefsConstants.DAILY_REWARD_DAY, DateTime.Today.ToString("yyyy-MM-dd"));
        PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, 40);
        Menu();
        var cur = CurrencyManager.instance;
        Assert.Equal((true, "40"), (cur.fruitsPanel.activeSelf, cur.fruitsText.text));
        // The fruit panel follows the menu's hide and show.
        LobbyPanelManager.singleton.HideMenu();
        Assert.False(cur.fruitsPanel.activeSelf);
        LobbyPanelManager.singleton.ShowMenu();
        Assert.True(cur.fruitsPanel.activeSelf);
        // After the menu scene is reloaded, the instance captured earlier must still be alive and
        // updated: 40 + 7 shows 47 on screen and in PlayerPrefs.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Menu);
        EngineLoop.Frame();
        CurrencyManager.AddFruits(7);
        Assert.Equal((true, "47", 47), (cur.fruitsPanel.activeSelf, cur.fruitsText.text, PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS)));
    }

    [Fact]
    public void DailyRewardIsGivenOnceADay()
    {
        Menu();
        var reward = Get<DailyRewardManager>("DailyReward");
        // A first start pays 50 fruits and opens the reward panel.
        Assert.Equal((true, 50), (reward.rewardPanel.activeSelf, CurrencyManager.Balance));
        Assert.Contains("+50", reward.rewardText.text);
        Press("CloseButton", "RewardPanel");
        // Once paid, the check fails for the rest of the same day.
        Assert.False(reward.CheckDaily());
        // Moving the saved day back by one makes the reward due again; it is paid within the wait
        // without reloading the menu, bringing the balance to 100.
        PlayerPrefs.SetString(PlayerPrefsConstants.DAILY_REWARD_DAY, DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
        Assert.True(Until(() => CurrencyManager.Balance == 100, 3));
        Assert.True(reward.rewardPanel.activeSelf);
    }

    [Fact]
    public void MapButtonsChangeTheMapAndPicturesHolePickersLoadStarsAndHoleButtonShowsTheHole()
    {
        // Map 1, hole 5 is saved with 2 stars, which the picker shows later.
        PlayerPrefs.SetInt(PlayerPrefsConstants.HoleStars(1, 5), 2);
        Menu();
        var maps = MapManager.singleton;
        Press("MapButtonDuel");
        Assert.True(maps.mapPanel.activeSelf);
        Press("Map1"); Press("MapButtonDuel"); Press("Map0"); Press("MapButtonDuel"); // chosen again while loading
        Press("Map1");
        // The chosen map's picture comes from child 1 of the map list and must appear on both the
        // lobby image and the duel map button.
        var map1 = maps.mapParent.GetChild(1).GetComponent<Image>().sprite;
        Assert.Equal((1, false, map1, map1), (maps.currentlySelectedMap, maps.mapPanel.activeSelf, maps.lobbyImg.sprite, maps.mapButtonImg[1].sprite));
        // The hole picker button starts on the all-holes picture.
        Assert.Equal("Icons/holes/level1/levelAll", maps.holePickersBtn[0].sprite.name);
        var hole = maps.holePickersParent[0];
        // Right after the map change, child 18 does not yet have its final picture; it gets it
        // after the first eighteen children, which hold level1 to level18.
        Assert.NotEqual("Icons/holes/level1/levelAll", hole.GetChild(18).GetComponent<Image>().sprite.name); // one by one
        Assert.True(Until(() => hole.GetChild(18).GetComponent<Image>().sprite.name == "Icons/holes/level1/levelAll"));
        Assert.Equal(Enumerable.Range(1, 18).Select(i => "Icons/holes/level1/level" + i), Enumerable.Range(0, 18).Select(i => hole.GetChild(i).GetComponent<Image>().sprite.name));
        var stars = hole.GetChild(4).Find("Stars");
        // Child 4 is hole 5: two full stars and one empty.
        Assert.Equal(new[] { "fullStar", "fullStar", "emptyStar" }, stars.Cast<Transform>().Select(s => s.GetComponent<Image>().sprite.name));

        // Child 11 picks hole 12 as a single hole; child 18 picks all 18 holes from hole 1.
        hole.GetChild(11).GetComponent<Button>().onClick.Invoke();
        Assert.Equal((12, 1, "12"), (maps.startHole, maps.pocetJamiek, HoleButtonOnEnable.HBOE.GetComponentInChildren<Text>().text));
        Assert.Equal("Icons/holes/level1/level12", HoleButtonOnEnable.HBOE.GetComponent<Image>().sprite.name);
        hole.GetChild(18).GetComponent<Button>().onClick.Invoke();
        Assert.Equal((1, 18, "ALL"), (maps.startHole, maps.pocetJamiek, HoleButtonOnEnable.HBOE.GetComponentInChildren<Text>().text));

        // The training game's scoreboard takes the par row of the chosen map.
        Press("TrainingPlayButton");
        Assert.True(Until(() => Object.FindObjectOfType<ButtonManagerScript>() != null));
        var board = Object.FindObjectOfType<ButtonManagerScript>().ScoreBoard;
        board.SetActive(true);
        EngineLoop.Frame();
        var par = board.transform.Find("ParRow");
        Assert.Equal(("5", "106"), (par.GetChild(1).GetChild(0).GetComponent<Text>().text, par.GetChild(19).GetChild(0).GetComponent<Text>().text));
    }

    [Fact]
    public void RandomToggleGoesIntoTheLobbyThatIsCreated()
    {
        Forget("MenuRnd");
        Master();
        Client("MenuRnd");
        // Random is set before creating, so the new lobby carries IS_RANDOM; a bool's ToString
        // gives "True".
        Get<Toggle>("Random").isOn = true;
        Press("CreateButton", "ServerList");
        // Opens the create window from the server list, then confirms inside it.
        Press("Window/CreateButton", "CreateServer");
        var lobbies = Object.FindObjectOfType<LobbiesModule>().Lobbies;
        Assert.True(Until(() => lobbies.Count == 1));
        Assert.Equal("True", lobbies.Values.Single().Properties[CustomSpawner.IS_RANDOM]);
    }

    [Fact]
    public void SettingsSaveSensitivityAndMuteAndShowSliderValues()
    {
        // The saved sensitivity of 30 must be on the slider at load.
        PlayerPrefs.SetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY, 30);
        Menu();
        var sens = Get<CameraSensitivityControl>("Sensitivity");
        Assert.Equal(30, sens.slider.value);
        // 80.6 is shown as set but stored as 80, the whole number below it, and GetSetnsitivity
        // returns a tenth of that: 8.
        sens.slider.value = 80.6f;
        Assert.Equal(("80.6", 80f, 8f), (sens.valueText.text, PlayerPrefs.GetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY), CameraSensitivityControl.GetSetnsitivity()));
        var mute = Get<SoundMute>("SoundMute");
        mute.GetComponent<Button>().onClick.Invoke();
        Assert.Equal((true, 1, mute.mutedSprite), (SoundMute.muted, PlayerPrefs.GetInt(PlayerPrefsConstants.SOUNDS_MUTED), mute.buttonImage.sprite));
        // Clearing the static flag and then re-enabling the button reloads muted from PlayerPrefs,
        // which still holds 1.
        SoundMute.muted = false;
        mute.gameObject.SetActive(false);
        mute.gameObject.SetActive(true);
        Assert.True(SoundMute.muted);
        mute.GetComponent<Button>().onClick.Invoke();
        Assert.Equal((false, 0), (SoundMute.muted, PlayerPrefs.GetInt(PlayerPrefsConstants.SOUNDS_MUTED)));
        var quality = Get<SliderHandler>("Quality");
        quality.slider.value = 0.5f;
        Assert.Equal("0.5", quality.valueText.text);
    }

    [Fact]
    public void LeaderboardButtonOpensTheLeaderboard()
    {
        Menu();
        int shown = Social.leaderboardShown;
        Press("LeaderboardButton");
        Assert.Equal(shown + 1, Social.leaderboardShown);
    }

    [Fact]
    public void HelperScriptsOfTheMenuDoWhatTheySay()
    {
        // These are the opposite of the expected values, so the asserts show that the menu set
        // them: vSync off, 60 frames a second and no screen sleep.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = -1;
        Menu();
        Assert.Equal((0, 60, SleepTimeout.NeverSleep), (QualitySettings.vSyncCount, Application.targetFrameRate, Screen.sleepTimeout));
        // Only one EventSystem may exist in the scene.
        Assert.Single(Object.FindObjectsOfType<EventSystem>());

        var spinner = Object.FindObjectsOfType<RotatingImage>().First().transform;
        var r = spinner.rotation;
        // The spinner turns by more than one degree within the wait.
        Assert.True(Until(() => Quaternion.Angle(r, spinner.rotation) > 1));

        Press("CreateButton", "ServerList");
        var window = Get<HidePanelClickOutside>("Window").transform.parent.gameObject;
        // A press at (20, 20) leaves the create window open; a press at (400, 300) closes it.
        Input.SetMouse(true, new Vector3(20, 20));
        EngineLoop.Frame();
        Assert.True(window.activeSelf);
        Input.SetMouse(true, new Vector3(400, 300));
        EngineLoop.Frame();
        Assert.False(window.activeSelf);

        var drag = Get<Prototype.NetworkLobby.DraggablePanel>("Window").transform;
        drag.GetComponent<Prototype.NetworkLobby.DraggablePanel>().OnDrag(new PointerEventData(null) { delta = new Vector2(5, 3) });
        // The window starts at the local origin and moves by exactly the drag delta.
        Assert.Equal(new Vector3(5, 3, 0), drag.localPosition);

        var list = Get<AutoSizeContent>("List").GetComponent<RectTransform>();
        list.transform.Go("Row0");
        list.transform.Go("Row1");
        EngineLoop.Frame();
        // With two rows, the list's height settles at 200 after a frame.
        Assert.Equal(200, list.sizeDelta.y);

        var canvas = LobbyPanelManager.singleton.transform.parent.gameObject;
        // After the menu is reloaded, the canvas captured earlier is still alive and only one
        // MainCanvasScript exists.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Menu);
        EngineLoop.Frame();
        Assert.True(canvas);
        Assert.Single(Object.FindObjectsOfType<MainCanvasScript>());
    }
}
