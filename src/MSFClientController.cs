/*
 * Runs the client side of a Barebones master-server session as a state machine. It connects to the
 * master server, logs in, then queues for a match, joins lobbies or sends and accepts challenges,
 * connects to the game server it is given, and returns to the menu when the game ends. Each
 * GoToState method records the new step in clientState. Most steps also start or stop the one
 * shared timeout coroutine in backgroundEnumerator and open or finish the one shared loading
 * promise. Master connection events, auth events and message handlers registered after login drive
 * the early steps, and game-server socket events drive the in-game ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Barebones.Logging;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Barebones.Networking;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Lives on a GameObject kept across scene loads. Other scripts reach it through the static
/// singleton, and UI buttons call its public click handlers.
/// </summary>
public class MSFClientController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake to the first instance only. Any later instance destroys its own GameObject
    /// before subscribing to anything.
    /// </summary>
    public static MSFClientController singleton;
    /// <summary>
    /// The value stored in clientState. OnPlayClick, JoinLobby, SendChallengeRequest,
    /// AcceptChallenge and the back button branch on RequestedGame, BetweenGames and Offline to
    /// decide whether a queue must be left first.
    /// </summary>
    public enum ClientState
    {
        Initial,
        ConnectingToMaster,
        ConnectedToMaster,
        FailedToConnectToMaster,
        LoggingIn,
        LoggedIn,
        FailedToLogIn,
        BetweenGames,
        RequestedGame,
        AssignedGame,
        FailedToGetGame,
        ConnectingToGameServer,
        ConnectedToGameServer,
        FailedToConnectToGameServer,
        GameStarted,
        GameEnded,
        DisconnectedFromGameServer,
        DisconnectedFromMaster,
        Stop,
        RequestedQueueLeave,
        Offline,
    }
    [Header("PREFABS")]
    public GameObject GUIPrefab;

    [Space]
    public string ServerIp = "127.0.0.1";
    public int ServerPort = 5000;

    public LogLevel LogLevel = LogLevel.Info;

    public Text queueWaitingText;
    public Button cancelButton;
    public Button goOnlineButton;
    public GameObject waitingPanel;
    public GameObject duelPanel;
    public RectTransform createWindow;

    /// <summary>
    /// Its level is overwritten in Awake with the LogLevel field, so the inspector value takes
    /// effect.
    /// </summary>
    public BmLogger Logger = Msf.Create.Logger(typeof(MSFClientController).Name);

    /// <summary>
    /// Scene loaded by OnConnectToGameServer when a matchmade or challenge game connection begins.
    /// </summary>
    public SceneField connectionScene;

    /// <summary>
    /// Enabled after login and disabled in offline mode through SetOnlineButtonsInteractable.
    /// </summary>
    public Menu3DButton[] onlineButtons;

    public WaitingPanel challengeWaitingPanel;

    // Timeout for connecting to master server
    private float ConnectToMasterTimeout = 10f; 

    // Timeout for connecting to game server when assigned
    public float ConnectToGameServerTimeout = 15f;

    // Timeout for requested game
    private float RequestedGameTimeout = 300f;

    /// <summary>
    /// Selects the socket type in SetupGameServerSocket: ClientSocketWs when true, ClientSocketUnet
    /// otherwise.
    /// </summary>
    public bool useWs;

    [Space]
    public float trainingMultiplier = 0.2f;

    /// <summary>
    /// Raised at the end of the match-details overload of GoToStateConnectingToGameServer, after
    /// the socket Connect call is issued. Awake subscribes OnConnectToGameServer to it.
    /// </summary>
    public event Action<GameServerMatchDetailsPacket> ConnectToGameServer;

    /// <summary>
    /// Raised at the end of the RoomAccessPacket overload of GoToStateConnectingToGameServer. Awake
    /// subscribes OnConnectToGameServerLobby to it.
    /// </summary>
    public event Action<RoomAccessPacket> ConnectToGameServerLobby;

    /// <summary>
    /// Built fresh by SetupGameServerSocket for each game connection. It is set to null after a
    /// failed connect, after a non-training game end and after a disconnect.
    /// </summary>
    private IClientSocket gameServerSocket;

    private ClientState clientState;

    /// <summary>
    /// Handle of the loading display currently shown. Each FireWithPromise overwrites it, so
    /// callers such as StartLoadingPromise finish the old one first; otherwise the old display can
    /// no longer be finished through this field.
    /// </summary>
    private EventsChannel.Promise promise;

    /// <summary>
    /// The running timeout or retry coroutine. Transitions call StopBackgroundEnumerator before or
    /// instead of starting a new one, so an old timeout callback cannot fire into a later state.
    /// </summary>
    private IEnumerator backgroundEnumerator;

    public event Action GameStarted;
    public event Action GameEnded;

    public GameObject loadingPanel;
    public GameObject menuCamera;
    public StatisticsManager statsManager;

    /// <summary>
    /// The duplicate check comes before any subscription, so a destroyed copy never adds handlers
    /// to the static Msf events. GoToStateInitial runs last, after Connected is subscribed, so a
    /// connection that completes quickly is not missed.
    /// </summary>
    void Awake()
    {
        if (singleton != null)
        {
            Debug.LogWarning(this.GetType()+" | Awake() instancia singletonu uz existuje -> destroy - " + gameObject.name);            
            Destroy(gameObject);
            return;
        }  
        singleton = this;        
        // Seeds Unity's random generator with the last four decimal digits of the current tick
        // count. For example, ticks ending in 5551234 give the seed 1234.
        UnityEngine.Random.InitState((int)(DateTime.Now.Ticks % 10000));

        Logger.LogLevel = LogLevel;

        Msf.Connection.Connected += Connected;
        Msf.Connection.Disconnected += Disconnected;
        Msf.Client.Auth.LoggedIn += OnLoggedIn;
        Msf.Client.Auth.LoggedOut += OnLoggedOut;

        GameStarted += OnGameStart;
        GameEnded += OnGameEnded;

        ConnectToGameServer += OnConnectToGameServer;

        ConnectToGameServerLobby += OnConnectToGameServerLobby;

        // Clearing first leaves GoToStateInitial as the button's only listener, so one click
        // starts exactly one reconnect.
        goOnlineButton.onClick.RemoveAllListeners();
        goOnlineButton.onClick.AddListener(GoToStateInitial);

        // Keeps the controller alive through the LoadScene calls in OnConnectToGameServer,
        // OnConnectToGameServerLobby and OnGameEnded.
        DontDestroyOnLoad(gameObject);        

        GoToStateInitial();       
    }

    /// <summary>
    /// Runs when the ConnectToGameServer event fires, which happens right after the socket's
    /// Connect call, not after the connection completes. It switches to connectionScene and reports
    /// the InGame status to the master server.
    /// </summary>
    private void OnConnectToGameServer(GameServerMatchDetailsPacket packet)
    {
        Logger.Info("Connected to game server");
        SceneManager.LoadScene(connectionScene.SceneName);
        // tu sa zmeni jeho samotny status na InGame lebo hned nato ide do hry
        ChangeStatus(FriendStatus.InGame);
    }

    /// <summary>
    /// Loads the scene named in the room access packet instead of connectionScene, then reports
    /// InGame the same way as the matchmade path.
    /// </summary>
    private void OnConnectToGameServerLobby(RoomAccessPacket packet)
    {
        Logger.Warn("Connected to game server lobby - ["+packet.RoomPort+"]  ["
                    + packet.AssignedPort+"] "+packet.SceneName);
        SceneManager.LoadScene(packet.SceneName);
        // tu sa zmeni jeho samotny status na InGame lebo hned nato ide do hry
        ChangeStatus(FriendStatus.InGame);
    }

    public void OnGameStart()
    {
        Logger.Warn("Starting game");
    }
    
    /// <summary>
    /// Finishes whichever loading display was stored last in promise.
    /// </summary>
    public void FinishPromise()
    {
        promise.Finish();
    }

    public void HideMenu()
    {
        LobbyPanelManager.singleton.HideMenu();
    }
    
    /// <summary>
    /// Subscribed to GameEnded in Awake, so it runs from GoToStateGameEnded before the status is
    /// set back to Online. It shows the interstitial, loads "NewMenu" and then shows the lobby
    /// menu.
    /// </summary>
    private void OnGameEnded()
    {
        Logger.Warn("Ending game");
        ReklamySkript.instance.ZobrazInterstitial();
        SceneManager.LoadScene("NewMenu");
        LobbyPanelManager.singleton.ShowMenu();
    }

    // Control other states

    private void Connected()
    {
        // Closes the "Connecting to the server" display opened in GoToStateConnectingToMaster
        // before GoToStateLoggingIn opens its own.
        FinishPromise(); // connecting string
        GoToStateConnectedToMaster();
    }

    private void Disconnected()
    {
        // Any loss of the master connection ends in the reconnect or offline dialog.
        Debug.LogError("Disconnect");
        GoToStateDisconnectedFromMaster();
    }

    /// <summary>
    /// If already authenticated, it replays OnLoggedIn instead of logging in again. On success the
    /// callback does nothing itself; OnLoggedIn runs through the Auth.LoggedIn subscription made in
    /// Awake.
    /// </summary>
    public void StartLogin(string username)
    {
        if(Msf.Client.Auth.IsLoggedIn)
        {
            OnLoggedIn();
            return;
        }
        Msf.Client.Auth.LogIn(username, (accountInfo, error) =>
        {
            // Only a null account together with a non-null error counts as failure. The dialog's
            // Retry calls OnEnableMainPanel.skript.Recheck, not StartLogin directly.
            if (accountInfo == null && error != null)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback(error, "Retry", OnEnableMainPanel.skript.Recheck));
                Logs.Error(error);
                return;
            }
        });
    }

    /// <summary>
    /// Only opens the "Logging in" display and records the state. The login request itself is sent
    /// by StartLogin. It is reached from GoToStateConnectedToMaster, OnLoggedOut and the retry
    /// button of GoToStateFailedToLogIn.
    /// </summary>
    private void GoToStateLoggingIn()
    {
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Logging in");
        clientState = ClientState.LoggingIn;
        Logger.Info("Logging in");
    }

    /// <summary>
    /// Entry point from Awake and from the go-online button. It passes straight on to connecting.
    /// </summary>
    private void GoToStateInitial()
    {
        clientState = ClientState.Initial;
        GoToStateConnectingToMaster();
    }

    /// <summary>
    /// Safe to call repeatedly: it does nothing when no coroutine is stored.
    /// </summary>
    private void StopBackgroundEnumerator()
    {
        if (backgroundEnumerator != null)
        {
            StopCoroutine(backgroundEnumerator);
            backgroundEnumerator = null;
        }
    }

    /// <summary>
    /// Calls Connect once immediately and again on each tick of the waiting coroutine, logging the
    /// elapsed time. If ConnectToMasterTimeout (10 seconds) passes without Connected firing, it
    /// moves to GoToStateFailedToConnectToMaster.
    /// </summary>
    private void GoToStateConnectingToMaster()
    {
        clientState = ClientState.ConnectingToMaster;
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Connecting to the server");
        backgroundEnumerator = CoroutineUtils.StartWaiting(
            ConnectToMasterTimeout,
            () => { GoToStateFailedToConnectToMaster("Timed out"); },
            1.0f,
            (time) =>
            {
                Msf.Connection.Connect(ServerIp, ServerPort);
                Logger.Info($"\"{ServerIp}:{ServerPort}\" {time}s");
            });
        StartCoroutine(backgroundEnumerator);
        Msf.Connection.Connect(ServerIp, ServerPort);
    }

    /// <summary>
    /// Public so other scripts can trigger it. It stops any pending timeout, so a queue or connect
    /// timer cannot fire later. "Connect" goes straight to ConnectingToMaster, skipping Initial,
    /// and "Play offline" goes to GoToStateOffline.
    /// </summary>
    public void GoToStateDisconnectedFromMaster()
    {
        StopBackgroundEnumerator();
        clientState = ClientState.DisconnectedFromMaster;
        Logger.Info("Disconnected from server");
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("Disconnected from server", "Connect", GoToStateConnectingToMaster, "Play offline", GoToStateOffline, true));
        
    }

    /// <summary>
    /// Reached from the connect timeout. FinishPromise removes the connecting display. "Retry"
    /// restarts through GoToStateInitial.
    /// </summary>
    private void GoToStateFailedToConnectToMaster(string error)
    {
        clientState = ClientState.FailedToConnectToMaster;
        FinishPromise();

        Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("Can't connect to server", "Retry", GoToStateInitial, "Play offline", GoToStateOffline, true));
        Logger.Error("Failed to connect to master server " + error);
    }

    /// <summary>
    /// Stopping the coroutine ends both the retry calls and the timeout that would otherwise report
    /// a failed connection.
    /// </summary>
    private void GoToStateConnectedToMaster()
    {
        StopBackgroundEnumerator();
        clientState = ClientState.ConnectedToMaster;
        Logger.Info($"at \"{ServerIp}:{ServerPort}\"");
        VersionChecker.Check(); // try to check for version
        GoToStateLoggingIn();   // automatically start logging in
    }

    /// <summary>
    /// Also called directly by StartLogin when already logged in. The username handed on is
    /// ReklamySkript.uzivatelskeMeno, not the account name from Auth.
    /// </summary>
    public void OnLoggedIn()
    {
        Logger.Info("Logged in");
        ClientFriendsController.singleton.ChangeMyStatus(FriendStatus.Online);
        GoToStateLoggedIn(ReklamySkript.uzivatelskeMeno);
    }

    private void OnBecomeOffline()
    {
        Logger.Info("OnBecomeOffline");
    }

    /// <summary>
    /// Only reopens the logging-in display. No new login request is sent here.
    /// </summary>
    public void OnLoggedOut()
    {
        Logger.Info("Logged out");
        Debug.LogError("Logged out: "+Msf.Client.Auth.IsLoggedIn);
        GoToStateLoggingIn();
    }

    /// <summary>
    /// Finishes the loading display, enables the online UI and stores the username in PlayerPrefs,
    /// which GetUsername reads back in offline mode. It then registers the post-login handlers and
    /// loads the rating stats before settling in BetweenGames.
    /// </summary>
    private void GoToStateLoggedIn(string username)
    {
        StopBackgroundEnumerator();
        FinishPromise(); // loggin string
        
        goOnlineButton.gameObject.SetActive(false);
        SetOnlineButtonsInteractable(true);

        clientState = ClientState.LoggedIn;

        // This PlayerPrefs value is what GetUsername returns, with "Player" as the fallback before
        // any login.
        PlayerPrefs.SetString(PlayerPrefsConstants.USERNAME, username);

        Logger.Info($"Logged in: {username}");

        LobbyInfo.SetPreferences();

        // Match details, rating updates and lobby kicks are accepted only after login. SetHandler replaces any
        // earlier handler, so repeated logins do not stack handlers.
        Msf.Client.Connection.SetHandler(MsfMessageTypes.GameServerMatchDetails, OnGameServerMatchDetails);
        Msf.Client.Connection.SetHandler(MsfMessageTypes.EloRatingUpdated, OnEloRatingUpdated);
        Msf.Client.Connection.SetHandler(MsfMessageTypes.MemberKicked, m => LobbyPlayerList.singleton.KickPlayer(m.Deserialize(new LobbyKickMemberPacket()).MemberName));

        // Each stat is parsed with int.Parse. A missing key throws KeyNotFoundException and a
        // non-numeric value throws FormatException, so GoToStateBetweenGames would not be reached.
        Dictionary<string,string> properties = Msf.Client.Auth.AccountInfo.Properties;
        statsManager.SetPlayerStats(int.Parse(properties[EloDbMySQL.TOTAL_GAMES]), 
                                    int.Parse(properties[EloDbMySQL.WON_GAMES]), 
                                    int.Parse(properties[EloDbMySQL.ELO1]), 
                                    int.Parse(properties[EloDbMySQL.ELO9]),
                                    int.Parse(properties[EloDbMySQL.ELO18]));
      
        GoToStateBetweenGames();
    }

    /// <summary>
    /// Applies the same flag to every Menu3DButton in onlineButtons. An empty array changes
    /// nothing.
    /// </summary>
    public void SetOnlineButtonsInteractable(bool interactable)
    {
        foreach (Menu3DButton btn in onlineButtons)
        {
            btn.SetInteractable(interactable);
        }
    }

    /// <summary>
    /// Ignores packets whose username differs from the logged-in account. Otherwise it writes the
    /// new values back into AccountInfo.Properties as strings, so for example Elo1 1250 becomes
    /// "1250", and refreshes the stats display.
    /// </summary>
    private void OnEloRatingUpdated(IIncommingMessage message)
    {
        EloRatingPacket packet = message.Deserialize(new EloRatingPacket());
        if (packet.Username != Msf.Client.Auth.AccountInfo.Username)
        {
            Logger.Error("WTF, this packet is not for me, but for: "+packet.Username);
            return;
        }
        Logger.Info("Elo rating update: " + packet);
        Dictionary<string, string> properties = Msf.Client.Auth.AccountInfo.Properties;
        properties[EloDbMySQL.ELO1] = ""+packet.Elo1;
        properties[EloDbMySQL.ELO9] = "" + packet.Elo9;
        properties[EloDbMySQL.ELO18] = "" + packet.Elo18;
        properties[EloDbMySQL.TOTAL_GAMES] = "" + packet.TotalGames;
        properties[EloDbMySQL.WON_GAMES] = "" + packet.WonGames;
        statsManager.SetPlayerStats(packet.TotalGames, packet.WonGames, packet.Elo1, packet.Elo9, packet.Elo18);
    }

    /// <summary>
    /// Registered after login. The server sends this when a queued match or an accepted challenge
    /// has a game server ready.
    /// </summary>
    private void OnGameServerMatchDetails(IIncommingMessage message)
    {
        GameServerMatchDetailsPacket packet = message.Deserialize(new GameServerMatchDetailsPacket());
        GoToStateAssignedGame(packet);
    }

    /// <summary>
    /// Stops the queue or challenge timeout and disables the cancel button, so the queue can no
    /// longer be left once a match is found. Only Normal and Challenge matches continue to the
    /// socket connection; any other type stays in AssignedGame.
    /// </summary>
    private void GoToStateAssignedGame(GameServerMatchDetailsPacket details)
    {
        StopBackgroundEnumerator();
        string detailsText = string.Format("Game Server Details  SpawnId {0}  SpawnCode {1}  MachineId {2}  AssignedPort {3}  GameSecondaryPort {4}",
                    details.SpawnId, details.SpawnCode, details.MachineId, details.AssignedPort, details.GamePort);
        Logger.Info(detailsText);
        SetWaitingTime("Match found");
       
        cancelButton.interactable = false;
        clientState = ClientState.AssignedGame;
        if(details.Type == MatchType.Normal || details.Type == MatchType.Challenge)
            GoToStateConnectingToGameServer(details);
    }

    /// <summary>
    /// "Try again" only reopens the logging-in display through GoToStateLoggingIn.
    /// </summary>
    private void GoToStateFailedToLogIn(string loginError)
    {
        clientState = ClientState.FailedToLogIn;
        Logger.Error("Failed to log in");
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("Failed to log in", "Try again", GoToStateLoggingIn, "Play offline", GoToStateOffline, true));
    }

    /// <summary>
    /// Idle state after login and after every finished or aborted game. ResetQueuePanel shows the
    /// duel panel again. OnPlayClick only starts a queue from here.
    /// </summary>
    private void GoToStateBetweenGames()
    {
        StopBackgroundEnumerator();
        clientState = ClientState.BetweenGames;
        ResetQueuePanel();
        Logger.Info("Between games");
    }

    private void ResetQueuePanel()
    {
        duelPanel.SetActive(true);
        waitingPanel.SetActive(false);
    }

    /// <summary>
    /// Sends JoinQueue with the selected queue type as a string. The 300-second waiting coroutine
    /// starts at once, without waiting for the reply, and updates the waiting text each tick. If
    /// the server rejects the request, it returns to BetweenGames, which also stops that coroutine.
    /// </summary>
    private void GoToStateRequestedGame()
    {
        StopBackgroundEnumerator();
        Logger.Info("Requested game");
        clientState = ClientState.RequestedGame;
        IMessage message = MessageHelper.Create(MsfMessageTypes.JoinQueue, QueueTypeToggles.type.ToString());
        Msf.Connection.Peer.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Logger.Error("Not success request game. [" + response + "]");
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Join queue failed"));
                GoToStateBetweenGames();
            }
            else {
                cancelButton.interactable = true;
                LobbyPanelManager.singleton.HidePanel(duelPanel);
                LobbyPanelManager.singleton.ShowPanel(waitingPanel);
            }
        });

        backgroundEnumerator = CoroutineUtils.StartWaiting(
            RequestedGameTimeout,
            () => { GoToStateFailedToGetGame("Timed out"); },
            1.0f,
            (time) =>
            {
                SetWaitingTime(time);
                Logger.Info("Waiting for game "+time);
            });
        StartCoroutine(backgroundEnumerator);
    }

    /// <summary>
    /// On success the panels are swapped and the state returns to BetweenGames before
    /// SuccessCallback runs, so callbacks such as JoinLobby or StartChallenge start from the idle
    /// state. On failure the state stays RequestedQueueLeave, and the coroutine started below can
    /// time out into GoToStateFailedToGetGame.
    /// </summary>
    private void GoToStateRequestedQueueLeave(Action SuccessCallback)
    {
        Logger.Info("Requested queue leave");
        clientState = ClientState.RequestedQueueLeave;
        IMessage message = MessageHelper.Create(MsfMessageTypes.LeaveQueue, QueueTypeToggles.type.ToString());
        Msf.Connection.Peer.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Logger.Error("Not success queue leave. [" + response + "]");
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Leave queue failed"));
            }
            else
            {
                LobbyPanelManager.singleton.HidePanel(waitingPanel);
                LobbyPanelManager.singleton.ShowPanel(duelPanel);
                GoToStateBetweenGames();
                if(SuccessCallback != null)
                    SuccessCallback();
            }
        });

        // Shows "Leaving" on each tick while the LeaveQueue reply is pending.
        backgroundEnumerator = CoroutineUtils.StartWaiting(
            RequestedGameTimeout,
            () => { GoToStateFailedToGetGame("Timed out"); },
            1.0f,
            (time) =>
            {
                SetWaitingTime("Leaving");
                Logger.Info("Waiting for game " + time);
            });
        StartCoroutine(backgroundEnumerator);
    }

    /// <summary>
    /// Shows the timeout dialog with the RequestedGameTimeout value, for example "in 300 seconds",
    /// then asks the server to leave the queue. The panel reset happens once the leave succeeds.
    /// </summary>
    private void GoToStateFailedToGetGame(string message)
    {
        StopBackgroundEnumerator();
        clientState = ClientState.FailedToGetGame;
        Logger.Error("Failed to get game: " + message);
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError($"We could not find game for you in {RequestedGameTimeout} seconds"));
        GoToStateRequestedQueueLeave(() => 
        {
            LobbyPanelManager.singleton.HidePanel(waitingPanel);
            LobbyPanelManager.singleton.ShowPanel(duelPanel);
            GoToStateBetweenGames();
        });
    }

    /// <summary>
    /// Creates a fresh socket and connects to MachineId on AssignedPort; GamePort appears only in
    /// the log line. The previous loading display is finished before the new one opens. The
    /// ConnectToGameServer event is raised last, once the timeout coroutine is running.
    /// </summary>
    private void GoToStateConnectingToGameServer(GameServerMatchDetailsPacket details)
    {
        clientState = ClientState.ConnectingToGameServer;
        SetupGameServerSocket();
        Logger.Info($"Connect to game server on {details.MachineId}:{details.GamePort}");
        FinishPromise();
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Connecting to game...");
        gameServerSocket.Connect(details.MachineId, details.AssignedPort);

        backgroundEnumerator = CoroutineUtils.StartWaiting(
            ConnectToGameServerTimeout,
            () => { GoToStateFailedToConnectToGameServer(); },
            1.0f,
            (time) =>
            {
                Logger.Info($"Connecting and waiting for game {time}s");
            });
        StartCoroutine(backgroundEnumerator);

        ConnectToGameServer?.Invoke(details);
    }

    /// <summary>
    /// Public entry for lobby games. It connects to RoomIp on AssignedPort, with RoomPort only
    /// logged, and raises ConnectToGameServerLobby at the end.
    /// </summary>
    public void GoToStateConnectingToGameServer(RoomAccessPacket details)
    {
        clientState = ClientState.ConnectingToGameServer;
        SetupGameServerSocket();
        Logger.Info($"Connect to game server lobby on {details.RoomIp}:{details.RoomPort}");
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Connecting to game...");
        gameServerSocket.Connect(details.RoomIp, details.AssignedPort);

        backgroundEnumerator = CoroutineUtils.StartWaiting(
            ConnectToGameServerTimeout,
            () => { GoToStateFailedToConnectToGameServer(); },
            1.0f,
            (time) =>
            {
                Logger.Info($"Connecting and waiting for game {time}s");
            });
        StartCoroutine(backgroundEnumerator);

        ConnectToGameServerLobby?.Invoke(details);
    }

    /// <summary>
    /// Reached when ConnectToGameServerTimeout (15 seconds) runs out on either connect path or on
    /// the timeout started by StartChallenge. It closes the loading display, drops the socket and
    /// returns to the menu in BetweenGames.
    /// </summary>
    private void GoToStateFailedToConnectToGameServer()
    {
        StopBackgroundEnumerator();
        FinishPromise();
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Failed to connect to game server"));

        Logger.Error("Failed to connect to game server");
        clientState = ClientState.FailedToConnectToGameServer;
        // The socket is unsubscribed before Disconnect, so a late Connected or Disconnected from it
        // changes no state.
        if (gameServerSocket != null)
        {
            gameServerSocket.Connected -= GoToStateConnectedToGameServer;
            gameServerSocket.Disconnected -= GoToStateDisconnectedFromGameServer;
            gameServerSocket.Disconnect();
        }
        gameServerSocket = null;

        // Brings the lobby menu back, because the connection may have been triggered from a hidden
        // menu.
        LobbyPanelManager.singleton.ShowMenu();
        GoToStateBetweenGames();
    }

    /// <summary>
    /// Only the exact texts "Start Game" and "End Game" change state; any other message is just
    /// logged. CompareTo is a culture-aware comparison, and a result of zero means the strings are
    /// equal.
    /// </summary>
    private void HandleGameServerMessage(IIncommingMessage msg)
    {
        string curMsg = msg.ToString();
        Logger.Info("Message from game server: " + curMsg);
        if (curMsg.CompareTo("Start Game") == 0)
        {
            GoToStateGameStarted();
        }
        else if (curMsg.CompareTo("End Game") == 0)
        {
            GoToStateGameEnded();
        }
    }

    /// <summary>
    /// Stops the connect timeout, so a connection that succeeds does not later trigger the failure
    /// path.
    /// </summary>
    private void GoToStateConnectedToGameServer()
    {
        FinishPromise();    // connecting to game  string
        StopBackgroundEnumerator();
        clientState = ClientState.ConnectedToGameServer;
        Logger.Info("Connected to game server");
    }

    /// <summary>
    /// Raises GameStarted, which Awake wired to OnGameStart.
    /// </summary>
    private void GoToStateGameStarted()
    {
        clientState = ClientState.GameStarted;
        Logger.Info("Game started");
        GameStarted?.Invoke();
    }

    /// <summary>
    /// Public, so it can be called directly as well as from the "End Game" message. For
    /// non-training matches, or when RoundManager.singleton is null, it unsubscribes Disconnected
    /// before closing the socket, so GoToStateDisconnectedFromGameServer does not run for this
    /// planned close. It then leaves any joined lobby, raises GameEnded, reports Online and returns
    /// to BetweenGames.
    /// </summary>
    public void GoToStateGameEnded()
    {
        clientState = ClientState.GameEnded;
        Logger.Info("Game ended");
        Kamera3DMenu.instance.GoToMainMenuPosition();

        if (RoundManager.singleton == null || RoundManager.singleton.matchType != MatchType.Training)
        {
            if (gameServerSocket != null)
            {
                gameServerSocket.Disconnected -= GoToStateDisconnectedFromGameServer;
                gameServerSocket.Disconnect();
                gameServerSocket = null;
            }
        }        

        // odpojenie z lobby 
        JoinedLobby lobby = Msf.Client.Lobbies.LastJoinedLobby;
        // Skips the leave when no lobby was joined or it has already been left.
        if (lobby != null && !lobby.HasLeft)
        {
            lobby.Leave();
        }

        GameEnded?.Invoke();
        
        ChangeStatus(FriendStatus.Online);
        GoToStateBetweenGames();
    }

    /// <summary>
    /// Runs from the socket's Disconnected event. If the state was not GameEnded, the debug log
    /// records which step was interrupted. After clearing the socket and telling
    /// UnetNetworkManager, it shows the master-disconnect dialog only when the master connection is
    /// also gone.
    /// </summary>
    private void GoToStateDisconnectedFromGameServer()
    {
        StopBackgroundEnumerator();
        if (clientState != ClientState.GameEnded)
        {
            Logger.Debug("aborted " + clientState);
        }
        clientState = ClientState.DisconnectedFromGameServer;
        Logger.Info("Disconnected from game server "+clientState);
        gameServerSocket.Connected -= GoToStateConnectedToGameServer;
        gameServerSocket.Disconnected -= GoToStateDisconnectedFromGameServer;
        gameServerSocket = null;

        UnetNetworkManager.sSingleton.DisconnectedFromGameServer();

        // Handle ingame disconnect
        if (!Msf.Connection.IsConnected)
        {
            GoToStateDisconnectedFromMaster();
        }
    }

    /// <summary>
    /// Each call creates a new socket and subscribes its Connected and Disconnected events plus the
    /// game-server message handler. The failure and disconnect paths undo these subscriptions.
    /// </summary>
    private void SetupGameServerSocket()
    {
        Logger.Info("Setuping game server sockets");
        if (useWs)
        {
            gameServerSocket = new ClientSocketWs();
        }
        else
        {
            gameServerSocket = new ClientSocketUnet();
        }
        Logger.Info("Sockets created: "+gameServerSocket );
        gameServerSocket.Connected += GoToStateConnectedToGameServer;
        gameServerSocket.Disconnected += GoToStateDisconnectedFromGameServer;
        gameServerSocket.SetHandler(new PacketHandler(MsfMessageTypes.Message, HandleGameServerMessage));
    }

    /// <summary>
    /// Called by client, when he clicked on room
    /// </summary>
    /// <param name="gameID"></param>
    /// <param name="passwordNeeded"></param>
    public void JoinLobby(int gameID, bool passwordNeeded)
    {
        // With three branches: if queued, it leaves the queue and joins in the callback; if inside
        // a different lobby that has not been left, it leaves it and joins in the callback;
        // otherwise, including when already in the same lobby, it joins directly.
        if (clientState == ClientState.RequestedGame)
        { // cancel queue
            GoToStateRequestedQueueLeave(() => { // OnQueueLeave
                StopBackgroundEnumerator();
                JoinLobby(gameID);
            });
        }
        else if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft
            && Msf.Client.Lobbies.LastJoinedLobby.Id != gameID)
        { // we are already in lobby - leave
            Msf.Client.Lobbies.LastJoinedLobby.Leave(() => {
                StopBackgroundEnumerator();
                JoinLobby(gameID);
            });
        }
        else
        {
            JoinLobby(gameID);
        }
    }

    /// <summary>
    /// Uses its own local promise, so finishing it leaves the shared promise field untouched. On
    /// success it moves the menu camera and makes LobbyPlayerList.singleton the lobby listener.
    /// </summary>
    private void JoinLobby(int gameID)
    {
        EventsChannel.Promise loadingPromise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Joining lobby");
        Msf.Client.Lobbies.JoinLobby(gameID, (lobby, error) =>
        {
            loadingPromise.Finish();
            if (lobby == null)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(error));
                Logger.Error("Lobby is null - " + error);
            }
            else
            {
                Kamera3DMenu.instance.GoToLobbyPosition();
                lobby.SetListener(LobbyPlayerList.singleton);
            }
        });
    }
    
    /// <summary>
    /// Before sending, it first leaves a queue or a joined lobby and shows the menu, using the same
    /// branch order as JoinLobby. Unlike JoinLobby, any lobby that has not been left is left,
    /// whatever its id.
    /// </summary>
    public void SendChallengeRequest(ChallengePacket packet)
    {
        if (clientState == ClientState.RequestedGame)
        { // cancel queue
            GoToStateRequestedQueueLeave(() => { // OnQueueLeave
                StopBackgroundEnumerator();
                LobbyPanelManager.singleton.ShowMenu();
                SendChallenge(packet);
            });
        }
        else if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft)
        { // we need leave current lobby, before challenging
            Msf.Client.Lobbies.LastJoinedLobby.Leave(() => { // OnLobbyLeave
                StopBackgroundEnumerator();
                LobbyPanelManager.singleton.ShowMenu();
                SendChallenge(packet);
            });
        }
        else
        {
            SendChallenge(packet);
        }
    }

    /// <summary>
    /// The hole, random flag, map and PocetJamiek are copied into the packet at send time,
    /// overwriting whatever the caller set. The waiting panel for packet.UserTo opens only after
    /// the server accepts the request.
    /// </summary>
    private void SendChallenge(ChallengePacket packet)
    {
        packet.HoleIndex = MapManager.singleton.startHole;
        packet.IsRandom = RandomToggle.random;
        packet.MapIndex = MapManager.singleton.currentlySelectedMap;
        packet.PocetJamiek = MapManager.singleton.pocetJamiek;

        IMessage message = Msf.Create.Message(MsfMessageTypes.SentChallengeRequest, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Something went wrong. Can't challenge friend, try again later"));
                Debug.LogError(this.GetType() + " | Problem with sending challenge request - " + response.AsString());
                return;
            }
            challengeWaitingPanel.Show(packet.UserTo);
        });
    }

    /// <summary>
    /// Same leave-first branching as SendChallengeRequest, but the menu is not shown before
    /// accepting.
    /// </summary>
    public void AcceptChallenge(ChallengePacket packet)
    {
        if (clientState == ClientState.RequestedGame)
        { // cancel queue
            GoToStateRequestedQueueLeave(() => { // OnQueueLeave
                StopBackgroundEnumerator();
                StartChallenge(packet);
            });
        } else if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft) {
            Msf.Client.Lobbies.LastJoinedLobby.Leave(() => { // OnLobbyLeave
                StopBackgroundEnumerator();
                StartChallenge(packet);
            });
        } else
        {
            StartChallenge(packet);
        }
    }

    /// <summary>
    /// After the server accepts, it opens the preparing display and starts the game-server timeout.
    /// The match-details message then leads to GoToStateAssignedGame, which stops that timeout.
    /// </summary>
    private void StartChallenge(ChallengePacket packet)
    {
        IMessage message = Msf.Create.Message(MsfMessageTypes.AcceptChallengeRequest, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Logger.Error(response.AsString());
                return;
            }

            StartLoadingPromise("Challenge accepted!\nPreparing server...");
            StartConnectToGameServerTimeout();
        });
    }
    
    /// <summary>
    /// Stops any running coroutine first, then fails to GoToStateFailedToConnectToGameServer if no
    /// match details arrive within ConnectToGameServerTimeout.
    /// </summary>
    public void StartConnectToGameServerTimeout()
    {
        StopBackgroundEnumerator();
        backgroundEnumerator = CoroutineUtils.StartWaiting(
           ConnectToGameServerTimeout,
           () => { GoToStateFailedToConnectToGameServer(); },
           1.0f,
           (time) =>
           {
               Logger.Info($"Connecting and waiting for game {time}s");
           });
        StartCoroutine(backgroundEnumerator);
    }

    /// <summary>
    /// Only a failure is reported, with a dialog and a log entry. Success has no follow-up.
    /// </summary>
    public void DeclineChallenge(ChallengePacket packet)
    {
        IMessage message = Msf.Create.Message(MsfMessageTypes.DeclineChallengeRequest, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Logger.Error(response.AsString());
                return;
            }
        });
    }

    /// <summary>
    /// Finishes the current display before storing the new one, so exactly one loading display is
    /// tracked.
    /// </summary>
    public void StartLoadingPromise(string text)
    {
        FinishPromise();
        promise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, text);
        Debug.Log(text);
    }

    public void ShowMenuCamera(bool show)
    {
        menuCamera.SetActive(show);
    }

    /// <summary>
    /// Needs Msf.Client.Auth.AccountInfo to be set, since the packet takes the logged-in username.
    /// A rejected change shows the server's response text in a dialog.
    /// </summary>
    public void ChangeStatus(FriendStatus status)
    {
        FriendPacket packet = new FriendPacket()
        {
            Username = Msf.Client.Auth.AccountInfo.Username,
            Status = status
        };
        IMessage message = Msf.Create.Message(MsfMessageTypes.ChangeMyStatus, packet);
        Msf.Client.Connection.SendMessage(message, (responseStatus, response) =>
        {
            if (responseStatus != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Logger.Error(response.AsString());
                return;
            }

        });
    }

    private void GoToStateStop()
    {
        clientState = ClientState.Stop;
        Logger.Info("STOP!!!");
    }

    /// <summary>
    /// Stops timers and loading, disables the online buttons and shows the go-online button, whose
    /// listener restarts at GoToStateInitial. The offline username comes from PlayerPrefs.
    /// </summary>
    public void GoToStateOffline()
    {
        clientState = ClientState.Offline;
        Logger.Info("OFFLINE");
        ClientFriendsController.singleton.ChangeMyStatus(FriendStatus.Offline);
        SetOnlineButtonsInteractable(false);
        Kamera3DMenu.instance.GoToMainMenuPosition();
        ReklamySkript.uzivatelskeMeno = GetUsername(); // offline mode
        StopBackgroundEnumerator();
        FinishPromise();

        goOnlineButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the name saved at the last login, or "Player" if none was saved.
    /// </summary>
    public string GetUsername()
    {
        return PlayerPrefs.GetString(PlayerPrefsConstants.USERNAME, "Player");
    }

    /// <summary>
    /// Formats seconds for the queue panel. For example, 12.5 becomes "12.5 sec" and the 0.0f from
    /// OnPlayClick becomes "0 sec".
    /// </summary>
    private void SetWaitingTime(float time)
    {
        queueWaitingText.text = time + " sec";
    }

    private void SetWaitingTime(string text)
    {
        queueWaitingText.text = text;
    }

    /// <summary>
    /// A queue starts only from BetweenGames. Offline gets its own message, and any other state
    /// shows a generic error dialog.
    /// </summary>
    public void OnPlayClick()
    {
        if (clientState == ClientState.Offline)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("You have to go online in order to play!"));
            return;
        }
        Logger.Info("Click on play button");
        if (clientState == ClientState.BetweenGames)
        {
            SetWaitingTime(0.0f);
            GoToStateRequestedGame();
        }
        else
        {
            Logger.Warn($"Clicked on play, but state is {clientState} i dont know what to do");
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Something went wrong, try again"));
        }
    }

    /// <summary>
    /// Stops the queue timer before sending the leave request. No callback is passed, so only the
    /// panel swap and the return to BetweenGames follow.
    /// </summary>
    public void OnLeaveQueueClick()
    {
        if (clientState == ClientState.Offline)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("You have to go online in order to leave queue!"));
            return;
        }
        StopBackgroundEnumerator();
        Logger.Info("Click on leave button");
        GoToStateRequestedQueueLeave(null);
    }

    /// <summary>
    /// When queued, it switches back to the play menu only after the server confirms the leave.
    /// Otherwise it switches at once.
    /// </summary>
    public void OnBackButtonDuelClick()
    {
        if (clientState == ClientState.RequestedGame)
        { // Leave queue
            if (clientState == ClientState.Offline)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("You have to go online in order to leave queue!"));
                return;
            }
            StopBackgroundEnumerator();
            GoToStateRequestedQueueLeave(() => {
                Menu3DButton.currentPanel = Menu3DButton.Panel.PlayMenu;
                Kamera3DMenu.instance.DuelToPlay();
            });
        } else
        {
            Menu3DButton.currentPanel = Menu3DButton.Panel.PlayMenu;
            Kamera3DMenu.instance.DuelToPlay();
        }
    }

    /// <summary>
    /// Ends a training session through the host-disconnect path of UnetNetworkManager.
    /// </summary>
    public void TrainingEndButtonClick()
    {
        UnetNetworkManager.sSingleton.OnDisconnectHostClick();
    }

    /// <summary>
    /// Ends an online game as a client through UnetNetworkManager.
    /// </summary>
    public void GameEndButtonClick()
    {
        UnetNetworkManager.sSingleton.OnDisconnectClientClick();
    }
}
