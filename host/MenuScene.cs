/*
 * Registers scene builders and builds the menu scene in code. RegisterAll links the menu, the
 * connection scene and every map and hole level name to a builder, and StartClient signs in and
 * loads the menu. BuildMenu creates several inactive roots: the 3D menu under MSFClientController,
 * the shop, the 2D MainCanvas and the training network manager. It fills their references with the
 * helpers here and in the other Scenes parts, then activates the canvas and shop before the rest.
 * Btn3D, HolePicker and ShopItem each build one repeated element.
 */
using System;
using Prototype.NetworkLobby;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// These names are used both for registration and for the controller's connection scene field.
    /// </summary>
    public const string Menu = "NewMenu", Connection = "Connection";
    public static GameObject MenuRoot;
    // The master's port on this machine (tests take a free one).
    public static int Port = 5000;

    public static void RegisterAll()
    {
        UnityEngine.SceneManagement.SceneManager.RegisterScene(Menu, BuildMenu);
        UnityEngine.SceneManagement.SceneManager.RegisterScene(Connection, BuildConnection);
        // One level per map row of LevelPairs.levelPairs and per hole 1 to 18, so 3 map rows
        // register 54 levels.
        for (int map = 0; map < LevelPairs.levelPairs.GetLength(0); map++)
            for (int hole = 1; hole <= 18; hole++)
            {
                // The for variables are shared across iterations, so each lambda captures its own
                // copies; "Level1_Hole3" builds map 1, hole 3.
                int m = map, h = hole;
                UnityEngine.SceneManagement.SceneManager.RegisterScene("Level" + m + "_Hole" + h, () => BuildLevel(m, h));
            }
    }

    // Signs in through the sign-in stand-in and loads the menu scene; the frames that follow connect it.
    public static void StartClient(string name)
    {
        Social.SignIn(name);
        UnityEngine.SceneManagement.SceneManager.LoadScene(Menu);
        EngineLoop.Frame();
    }

    static Menu3DButton Btn3D(Transform p, string name, Action<Menu3DButton> flag = null)
    {
        var b = p.Add<Menu3DButton>(name);
        // A new UnityEvent for each button, so a flag callback that adds a listener has an event
        // to attach to.
        b.OnClick = new UnityEvent();
        b.gameObject.AddComponent<Animation>();
        b.gameObject.AddComponent<SphereCollider>();
        var t = b.transform.Add<TextMesh>("Text");
        t.text = name;
        t.gameObject.AddComponent<MeshRenderer>();
        // flag runs last, on the finished button, to set its one flag or add its listener.
        flag?.Invoke(b);
        return b;
    }

    // Nineteen hole buttons (18 holes and "all"), each with its stars.
    static Transform HolePicker(Transform p, string name, Sprite full, Sprite empty)
    {
        // Entries Hole1 to Hole19, each an image with a label, a star component holding both
        // sprites and three star images.
        var picker = p.Go(name).transform;
        for (int i = 1; i <= 19; i++)
        {
            var h = picker.Img("Hole" + i).transform;
            h.Txt("Text", i < 19 ? "Hole " + i : "ALL");
            var stars = h.Add<HoleElementInit>("Stars");
            stars.plnaHviezda = full;
            stars.prazdnaHviezda = empty;
            for (int s = 0; s < 3; s++) stars.transform.Img("Star" + s);
            int n = i; // a hole: start there, 1 hole; "ALL": from hole 1, 18 holes
            // Each click also refreshes the training hole button through the static
            // HoleButtonOnEnable.HBOE, which has to exist by the time of the click.
            h.gameObject.AddComponent<Button>().onClick.AddListener(() => { MapManager.singleton.SetStartHole(n < 19 ? n : 1);
                MapManager.singleton.SetPocetJamiek(n < 19 ? 1 : 18); HoleButtonOnEnable.HBOE.CustomOnEnable(); });
        }
        return picker;
    }

    static ShopElementsInit ShopItem(Transform p, string name, bool ball, int cost, Color c)
    {
        var e = p.Add<ShopElementsInit>(name);
        var t = e.transform;
        e.stringName = name;
        e.isBall = ball;
        e.cost = cost;
        var img = e.gameObject.AddComponent<Image>();
        img.color = c;
        var info = e.gameObject.AddComponent<InfoTextureColor>();
        info.color = c;
        info.image = img;
        // Only trails load a texture, for example blueTrail loads trails/blueTrail; balls keep
        // only the color.
        if (!ball) info.texture = Resources.Load<Texture>("trails/" + name);
        e.selected = t.Img("Selected").gameObject;
        e.locked = t.Img("Locked").gameObject;
        e.costText = t.Txt("Cost");
        // The item's own OnClick handles the press, and cost and name are set on the component
        // before it.
        e.gameObject.AddComponent<Button>().onClick.AddListener(e.OnClick);
        return e;
    }

    static void BuildMenu()
    {
        // --- the 3D menu: kept with the controller (DontDestroyOnLoad), camera hidden in game ---
        var root = MenuRoot = Build.Go("MSFClientController");
        // The root has no parent, so it stays inactive until Build.Activate at the end, and all of
        // its children and the controller's references are set before then.
        var c = root.AddComponent<MSFClientController>();
        // The controller takes the master port from Port.
        c.ServerPort = Port;
        var r = root.transform;
        // This holder keeps the lobby seat template and the in-game GUI template.
        var prefabs = r.Holder();

        var cam = r.Go("MenuCamera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var k = cam.AddComponent<Kamera3DMenu>();
        k.animator = cam.AddComponent<Animator>();
        // The camera's lobby position and its move and turn speeds are set here.
        k.poziciaLobbies = new Vector3(0, 2, -10);
        k.rychlostPrePoziciu = 0.5f;
        k.rychlostPreRotaciu = 5f;
        c.menuCamera = cam;

        // The shop is a separate root, so it is switched on by its own call at the end.
        var shopRoot = Build.Go("Shop");
        var shop = shopRoot.AddComponent<ShopManager>();
        shopRoot.AddComponent<FruitsOnEnable>();
        k.canvasBalls = shopRoot.transform.Add<Canvas>("CanvasBalls");
        k.canvasTrails = shopRoot.transform.Add<Canvas>("CanvasTrails");
        k.canvasBalls.gameObject.AddComponent<GraphicRaycaster>();
        k.canvasTrails.gameObject.AddComponent<GraphicRaycaster>();
        shop.ballsParent = k.canvasBalls.transform.Go("Balls");
        shop.trailsParent = k.canvasTrails.transform.Go("Trails");
        // Prices: the default ball and trail cost 0, the red ball 100, the football 300 and the
        // blue trail 150.
        ShopItem(shop.ballsParent.transform, "defaultBall", true, 0, Color.white);
        ShopItem(shop.ballsParent.transform, "colorBallRed", true, 100, Color.red);
        ShopItem(shop.ballsParent.transform, "footballBall", true, 300, Color.white);
        ShopItem(shop.trailsParent.transform, "defaultTrail", false, 0, Color.white);
        ShopItem(shop.trailsParent.transform, "blueTrail", false, 150, Color.blue);
        var sb = shopRoot.transform.Add<Menu3DShopBall>("ShopBall");
        sb.gameObject.AddComponent<MeshRenderer>();
        sb.gameObject.AddComponent<LineRenderer>();
        shop.ball = sb;

        var buttons = r.Go("Menu3DButtons").transform;
        // Each 3D button sets one flag, except ShopBack and DuelBack, which add a listener
        // instead.
        Btn3D(buttons, "Play", b => b.playButton = true);
        Btn3D(buttons, "Settings", b => b.settingsButton = true);
        Btn3D(buttons, "Shop", b => b.menuToShop = true);
        Btn3D(buttons, "ShopBack", b => b.OnClick.AddListener(b.ShopBackClick));
        Btn3D(buttons, "Highscores", b => b.menuToHs = true);
        Btn3D(buttons, "PlayBack", b => b.playToMenu = true);
        Btn3D(buttons, "SettingsBack", b => b.settingsToMenu = true);
        Btn3D(buttons, "HighscoresBack", b => b.hSToMenu = true);
        Btn3D(buttons, "Training", b => b.playToTraining = true);
        Btn3D(buttons, "TrainingBack", b => b.trainingToMenu = true);
        var duel = Btn3D(buttons, "Duel", b => b.playToDuel = true);
        var servers = Btn3D(buttons, "Servers", b => b.playToServers = true);
        Btn3D(buttons, "ServersBack", b => b.serversToPlay = true);
        Btn3D(buttons, "DuelBack", b => b.OnClick.AddListener(b.OnBackDuelClick));
        Btn3D(buttons, "QuitBack", b => b.quitToMenu = true);
        Btn3D(buttons, "Exit", b => b.exitGame = true);
        // Duel and Servers are the online buttons, and one array of them is shared by the
        // controller and OnlineButtonsReferences.
        c.onlineButtons = new[] { duel, servers };
        var onlineRefs = buttons.gameObject.AddComponent<OnlineButtonsReferences>();
        onlineRefs.onlineButtons = c.onlineButtons;

        // Lobby: seats ("Podstavce"), the last one for the current player, and the seat template.
        var lobby = r.Add<LobbyPlayerList>("Lobby");
        var lt = lobby.transform;
        lobby.playerList = lt.Go("Podstavce").transform;
        // Six seats, Seat0 to Seat5, under Podstavce.
        for (int i = 0; i < 6; i++) lobby.playerList.Go("Seat" + i);
        lobby.backButton = Btn3D(lt, "LobbyBack");
        // The seat template goes under the 3D holder and is made inactive at the end, so each copy
        // also starts inactive.
        var seat = prefabs.Add<LobbyPlayer>("LobbyPlayer");
        var st = seat.transform;
        seat.gameObject.AddComponent<MeshRenderer>();
        seat.gameObject.AddComponent<LineRenderer>();
        seat.playerName = st.Add<TextMesh>("Name");
        seat.masterIcon = st.Go("MasterIcon");
        seat.statusIndicator = st.Add<SpriteRenderer>("Status");
        seat.statusReady = Build.Sp("statusReady");
        seat.statusNotReady = Build.Sp("statusNotReady");
        seat.popupButtons = st.Go("PopupButtons", false);
        seat.removePlayerButton = seat.popupButtons.transform.Add<OnPointerUp>("Kick");
        seat.addFriendButton = seat.popupButtons.transform.Add<OnPointerUp>("AddFriend");
        // Both popup buttons get a sprite, gray as the disabled color, and a new event before
        // their listeners are added below.
        foreach (var b in new[] { seat.removePlayerButton, seat.addFriendButton })
        {
            b.gameObject.AddComponent<SpriteRenderer>();
            b.disabledColor = Color.gray;
            b.onPointerUp = new UnityEvent();
        }
        seat.removePlayerButton.onPointerUp.AddListener(seat.OnKickClick);
        seat.addFriendButton.onPointerUp.AddListener(seat.OnAddFriendClick);
        seat.gameObject.SetActive(false);
        lobby.userPrefab = seat.gameObject;

        // --- the 2D menu: one canvas kept across loads (MainCanvasScript) ---
        var canvas = Build.Go("MainCanvas");
        // This second inactive root holds the 2D menu; uiPrefabs keeps the server row, friend and
        // request templates.
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<MainCanvasScript>();
        canvas.AddComponent<GraphicSettings>();
        canvas.AddComponent<EventSystemChecker>();
        var ui = canvas.transform;
        var uiPrefabs = ui.Holder();

        var lpm = ui.Add<LobbyPanelManager>("LobbyPanelManager");
        // The dialog box and loading UI are built as children of the lobby panel manager.
        lpm.panelParent = canvas;
        lpm.dialogBox = DialogBox(lpm.transform);
        lpm.loading = Loading(lpm.transform);

        ui.Add<ReklamySkript>("ReklamySkript");
        ui.Add<LobbyInfo>("LobbyInfo");
        var reward = ui.Add<DailyRewardManager>("DailyReward");
        var currency = ui.Add<CurrencyManager>("Currency");
        // stats, unlock and waiting are kept in locals for Wire and also stored in the controller
        // or the shop.
        var stats = c.statsManager = ui.Add<StatisticsManager>("Statistics");
        var unlock = shop.unlockPanel = ui.Add<UnlockPanel>("UnlockPanel");
        var waiting = c.challengeWaitingPanel = ui.Add<WaitingPanel>("WaitingPanel");
        var popups = ui.Add<PopupPanelManager>("PopupPanel");

        // Map choice and hole pickers.
        var maps = ui.Add<MapManager>("MapManager");
        maps.panelManager = lpm;
        maps.mapPanel = maps.transform.Go("MapPanel", false);
        maps.mapParent = maps.mapPanel.transform.Go("Window").transform;
        // One map button per map row; n copies m for the click lambda, which passes both the index
        // and the clicked image.
        for (int m = 0; m < LevelPairs.levelPairs.GetLength(0); m++)
        {
            var img = maps.mapParent.Img("Map" + m); int n = m;
            img.gameObject.AddComponent<Button>().onClick.AddListener(() => { maps.OnMapClickIndex(n); maps.OnMapClickSprite(img); });
        }
        var main = ui.Add<OnEnableMainPanel>("Panels");
        main.reward = reward;
        lpm.panels = main.gameObject;
        var mt = main.transform;

        maps.lobbyImg = mt.Img("LobbyMapImg");
        maps.mapButtonImg = new[] { mt.Img("MapButtonDuel"), mt.Img("MapButtonCreate") };
        // Both map buttons open the map panel.
        foreach (var mb in maps.mapButtonImg) mb.gameObject.AddComponent<Button>().onClick.AddListener(() => maps.ShowMapPanel(true));
        mt.Btn("LeaderboardButton", main.ZobrazLeaderboard);
        var full = Build.Sp("fullStar");
        var empty = Build.Sp("emptyStar");
        // Index 0 is the training picker, which is also given to the training hole button; index 1
        // is the create picker.
        maps.holePickersParent = new[] { HolePicker(mt, "HolesTraining", full, empty), HolePicker(mt, "HolesCreate", full, empty) };
        maps.holePickersBtn = new[] { mt.Img("HoleButtonCreate") };
        var hb = mt.Add<HoleButtonOnEnable>("HoleButtonTraining");
        hb.img = hb.gameObject.AddComponent<Image>();
        hb.holesParent = maps.holePickersParent[0];
        hb.transform.Txt("Text", "ALL");

        // Duel: the queue.
        c.duelPanel = mt.Go("DuelPanel");
        c.duelPanel.transform.Btn("PlayButton", c.OnPlayClick);
        c.waitingPanel = mt.Go("QueuePanel", false);
        c.queueWaitingText = c.waitingPanel.transform.Txt("WaitingText");
        c.cancelButton = c.waitingPanel.transform.Btn("CancelButton", c.OnLeaveQueueClick);
        c.waitingPanel.transform.Img("Spinner").gameObject.AddComponent<RotatingImage>();
        c.goOnlineButton = mt.Btn("GoOnlineButton");
        c.loadingPanel = mt.Go("LoadingPanel", false);
        // NetworkManager() adds another inactive root that wakes with the others; the training
        // button calls its StartTraining.
        mt.Btn("TrainingPlayButton", NetworkManager().StartTraining);
        // The in-game GUI template is built under the 3D holder, so it does nothing until copied.
        c.GUIPrefab = GamePrefabs.Gui(prefabs);
        c.connectionScene = new SceneField { SceneName = Connection };

        // Create a lobby: the window is child 0 of CreateServerUI's object, shown by activating that object.
        var create = ui.Add<CreateServerUI>("CreateServer");
        // The whole CreateServer object is inactive; Wire later finds it by name under ui and adds
        // the random toggle to its Window.
        create.gameObject.SetActive(false);
        var cw = create.transform.Go("Window");
        // The window's RectTransform is shared with the server list below.
        c.createWindow = cw.GetComponent<RectTransform>();
        create.Name = cw.transform.Input("Name");
        cw.transform.Btn("CreateButton", create.OnCreateClick);
        cw.AddComponent<HidePanelClickOutside>();

        // Server list with its row template.
        var list = mt.Add<ServerListUI>("ServerList");
        var lst = list.transform;
        // Rows stack vertically, and AutoSizeContent sits on the same list object.
        list.serverList = lst.Go("List").GetComponent<RectTransform>();
        list.serverList.gameObject.AddComponent<VerticalLayoutGroup>();
        list.serverList.gameObject.AddComponent<AutoSizeContent>();
        list.NoServersText = lst.Txt("NoServers", "No servers").gameObject;
        list.loading = lst.Img("Loading").gameObject;
        list.loading.AddComponent<RotatingImage>();
        list.createWindow = c.createWindow;
        lst.Btn("RefreshButton", list.OnRefreshClick);
        lst.Btn("CreateButton", list.OnCreateGameClick);
        // Row template under the 2D holder.
        var row = uiPrefabs.Add<ServerListItemUI>("ServerListItem");
        var rt = row.transform;
        row.LockImage = rt.Img("Lock").gameObject;
        row.MapImg = rt.Img("Map");
        row.RandomImg = rt.Img("Random");
        row.Name = rt.Txt("Name");
        row.Players = rt.Txt("Players");
        row.JoinButton = rt.Btn("JoinButton");
        row.UnknownMapSprite = Build.Sp("unknownMap");
        list.ItemPrefab = row.gameObject;

        // The lobby's name, status and images sit on the main panels, apart from its 3D seats.
        lobby.lobbyName = mt.Txt("LobbyName", "Lobby");
        lobby.gameStatus = mt.Txt("LobbyStatus");
        lobby.map = mt.Img("LobbyMap");
        lobby.random = mt.Img("LobbyRandom");
        lobby.ReadyButton = mt.Btn("ReadyButton", lobby.OnReadyClick);
        lobby.ReadyButtonTick = lobby.ReadyButton.transform.Img("Tick");

        // Friends.
        var friends = ui.Add<ClientFriendsController>("Friends");
        var ft = friends.transform;
        friends.friendsParent = ft.Go("FriendList").transform;
        friends.friendsParent.gameObject.AddComponent<VerticalLayoutGroup>();
        friends.friendsParent.gameObject.AddComponent<AutoSizeContent>();
        friends.requestParent = ft.Go("RequestList").transform;
        // The friends controller shares the lobby seats, the popup manager and the waiting panel
        // built above.
        friends.lobbyPanel = lobby.playerList;
        friends.popupPanel = popups;
        friends.waitingPanel = waiting;
        friends.inGameColor = Color.yellow;
        friends.usernameText = ft.Txt("Username");
        friends.onlineText = ft.Txt("Online");
        friends.requestsText = ft.Txt("Requests");
        friends.onlineCircleText = ft.Go("OnlineCircle").transform.Txt("Text");
        friends.requestsCircleText = ft.Go("RequestsCircle").transform.Txt("Text");
        friends.statusText = ft.Txt("Status");
        friends.addFriendButton = ft.Btn("AddFriendButton", friends.OnAddPlayerUsernameClick);
        // Friend row template: its buttons panel starts hidden, and clicking the row calls
        // OnFriendClick.
        var fe = uiPrefabs.Add<FriendElement>("FriendElement");
        var fet = fe.transform;
        fe.usernameText = fet.Txt("Username");
        fe.onlineImg = fet.Img("OnlineImg");
        fe.buttonsPanel = fet.Go("Buttons", false);
        fe.challengeButton = fe.buttonsPanel.transform.Btn("ChallengeButton", fe.OnChallengeClick);
        fe.inviteButton = fe.buttonsPanel.transform.Btn("InviteButton", fe.OnInviteClick);
        fe.buttonsPanel.transform.Btn("RemoveButton", fe.OnRemoveClick);
        fe.gameObject.AddComponent<Button>().onClick.AddListener(fe.OnFriendClick);
        friends.friendElementPrefab = fe.gameObject;
        var req = uiPrefabs.Add<RequestElement>("RequestElement");
        RequestRow(req);
        friends.requestElementPrefab = req.gameObject;

        // Challenge window: child 0, shown by activating the panel's object.
        var ch = friends.challengePanel = ui.Add<ChallengePanel>("ChallengePanel");
        // Stored in friends and passed to Wire for the waiting panel's cancel button.
        ch.gameObject.SetActive(false);
        var chw = ch.transform.Go("Window");
        chw.AddComponent<DraggablePanel>();
        ch.Title = chw.transform.Txt("Title");
        ch.waitingPanel = waiting;
        chw.transform.Btn("ChallengeButton", ch.OnChallengeClick);
        // Close asks the lobby panel manager to hide this window.
        chw.transform.Btn("CloseButton", () => lpm.HideWindow(chw.GetComponent<RectTransform>()));

        // Settings.
        var settings = mt.Go("Settings").transform;
        var sens = settings.Add<CameraSensitivityControl>("Sensitivity");
        sens.slider = sens.transform.Add<Slider>("Slider");
        // The sensitivity slider runs from 1 to 100.
        sens.slider.minValue = 1;
        sens.slider.maxValue = 100;
        sens.valueText = sens.transform.Txt("Value");
        sens.slider.onValueChanged.AddListener(sens.OnSensitivityChanged);
        var mute = settings.Add<SoundMute>("SoundMute");
        mute.buttonImage = mute.gameObject.AddComponent<Image>();
        mute.mutedSprite = Build.Sp("muted");
        mute.unMutedSprite = Build.Sp("unmuted");
        mute.gameObject.AddComponent<Button>().onClick.AddListener(mute.MuteSoundClick);
        var sh = settings.Add<SliderHandler>("Quality");
        sh.slider = sh.transform.Add<Slider>("Slider");
        sh.valueText = sh.transform.Txt("Value");
        // The quality listener drops the value passed in and calls OnValeuChanged with no
        // argument.
        sh.slider.onValueChanged.AddListener(v => sh.OnValeuChanged());

        // Wire and Popups run after everything else, because Wire looks up DuelPanel and
        // CreateServer by name and uses the challenge panel.
        Wire(reward, currency, stats, unlock, waiting, ch, ui, mt);
        Popups(popups);
        // the canvas first: the dialog and loading UI subscribe before the controller connects
        canvas.SetActive(true);
        // The shop is next, then Activate wakes the 3D root and the network manager; the canvas
        // and shop are already active, so setting them again changes nothing.
        shopRoot.SetActive(true);
        Build.Activate();
    }

    // The connection scene: what the client needs between the menu and the match.
    static void BuildConnection()
    {
        // Only a camera, under its own root, which is activated at once.
        Build.Go("Camera").AddComponent<Camera>();
        Build.Activate();
    }
}
