/*
 * Exercises matchmaking between a menu client and a second user driven by raw messages: queueing
 * by hole count, leaving the queue, connecting to the game server the master assigns, returning to
 * the menu and updating Elo ratings. Every test calls Start first. It brings up the master, logs
 * QueueA in through the menu scene and QueueB as a bare user whose handler stores the match
 * details it receives. Play combines Queue, PlayClick and Send to put both players into a match
 * and returns the GameServerStandIn started for it, which tests then end or close. Db reads and
 * writes the accounts table directly to seed and check ratings.
 */
using System.Linq;
using Barebones.MasterServer;
using Barebones.Networking;
using MySqlConnector;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class QueueTests : GameTest
{
    /// <summary>
    /// The menu controller for QueueA, the user QueueB, and the last match details QueueB received;
    /// Start sets the first two, and Play clears the details.
    /// </summary>
    MSFClientController c;
    MsfClient b;
    GameServerMatchDetailsPacket details;

    // Master, the menu client QueueA and the driven user QueueB, who records the match details it gets.
    void Start()
    {
        Forget("QueueA", "QueueB", "QueueC");
        Master();
        c = Client("QueueA");
        b = User("QueueB");
        b.Connection.SetHandler(MsfMessageTypes.GameServerMatchDetails, m => details = m.Deserialize(new GameServerMatchDetailsPacket()));
    }

    /// <summary>
    /// Sends op with text and blocks until the response callback gives a status other than Default,
    /// then returns that status.
    /// </summary>
    static ResponseStatus Send(MsfClient u, short op, string text)
    {
        ResponseStatus st = ResponseStatus.Default;
        u.Connection.SendMessage(MessageHelper.Create(op, text), (s, r) => st = s);
        Assert.True(Until(() => st != ResponseStatus.Default));
        return st;
    }

    static object Db(string sql, params object[] v)
    {
        using var db = new MySqlConnection("Server=127.0.0.1;Database=minigolf;User ID=minigolf;Password=minigolf");
        db.Open();
        using var cmd = new MySqlCommand(sql, db);
        for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i]);
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// Switching the toggle off and then on makes it fire even when it is already on; Single throws
    /// unless exactly one toggle has this hole count.
    /// </summary>
    void Queue(int holes)
    {
        var t = c.duelPanel.GetComponentsInChildren<QueueTypeToggles>().Single(q => q.holes == holes).GetComponent<UnityEngine.UI.Toggle>();
        t.isOn = false;
        t.isOn = true;
    }

    // A button of the menu scene, clicked as the player would.
    static void Click(GameObject panel, string name) => panel.transform.Find(name).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

    /// <summary>
    /// Clicks Play in the duel panel and waits for the waiting panel, which shows that the client
    /// is queued.
    /// </summary>
    void PlayClick()
    {
        Click(c.duelPanel, "PlayButton");
        Assert.True(Until(() => c.waitingPanel.activeSelf));
    }

    /// <summary>
    /// Null once the user is no longer logged in at the master.
    /// </summary>
    static IPeer MasterPeer(string name) => Object.FindObjectOfType<AuthModule>().GetLoggedInUser(name)?.Peer;

    // Play in the menu, QueueB queues too, both connect to the stand-in and the game starts.
    GameServerStandIn Play(int holes)
    {
        // Cleared so that the wait below passes only on details from this match.
        details = null;
        Queue(holes);
        PlayClick();
        // QueueB joins the same hole count through a message.
        Assert.Equal(ResponseStatus.Success, Send(b, MsfMessageTypes.JoinQueue, holes.ToString()));
        Assert.True(Until(() => details != null));
        // A socket for QueueB connects to the assigned port; the game starts only once both
        // players are connected.
        var game = new ClientSocketUnet();
        game.Connect("127.0.0.1", details.AssignedPort);
        Assert.True(Until(() => State() == "GameStarted"));
        return GameServerStandIn.running.Last();
    }

    [Fact]
    public void PlayFindsMatchConnectsStartsAndEndsBackInMenu()
    {
        Start();
        // Set so that the return afterwards can be seen changing the panel to MainMenu.
        Menu3DButton.currentPanel = Menu3DButton.Panel.Duel;
        var server = Play(18);
        Assert.Equal(MatchType.Normal, details.Type);
        Assert.Equal("Match found", c.queueWaitingText.text);
        Assert.Equal(Scenes.Connection, SceneManager.GetActiveScene().name);
        Assert.True(Until(() => Logged("'QueueA', count: 0, status: InGame")));
        int ads = ReklamySkript.interstitials;
        // The game ends with QueueA as the argument; the client then goes back to the menu scene,
        // the master logs QueueA as Online after InGame, and one interstitial is shown.
        server.EndGame("QueueA");
        Assert.True(Until(() => State() == "BetweenGames" && SceneManager.GetActiveScene().name == Scenes.Menu
            && Log.FindLastIndex(l => l.Contains("'QueueA', count: 0, status: Online")) > Log.FindIndex(l => l.Contains("status: InGame"))));
        Assert.Equal(ads + 1, ReklamySkript.interstitials);
        Assert.True(c.duelPanel.activeSelf && !c.waitingPanel.activeSelf);
        Assert.Equal(Menu3DButton.Panel.MainMenu, Menu3DButton.currentPanel);
        Assert.Equal("disconnectToMenu", Kamera3DMenu.instance.animator.lastTrigger);
    }

    [Fact]
    public void MasterQueuesMatchOnlySameHoleCountAndDropLeavers()
    {
        Start();
        Queue(9);
        PlayClick();
        // 5 is not an accepted hole count; 18 is accepted but does not match QueueA's 9, so no
        // game starts until QueueB joins 9.
        Assert.Equal(ResponseStatus.Failed, Send(b, MsfMessageTypes.JoinQueue, "5"));
        Assert.Equal(ResponseStatus.Success, Send(b, MsfMessageTypes.JoinQueue, "18"));
        Assert.Empty(GameServerStandIn.running);
        Assert.Equal(ResponseStatus.Success, Send(b, MsfMessageTypes.JoinQueue, "9"));
        Assert.Equal(new[] { "QueueA", "QueueB" }, GameServerStandIn.running.Single().Players);
        // one that disconnects leaves the queue
        var d = User("QueueC");
        Assert.Equal(ResponseStatus.Success, Send(d, MsfMessageTypes.JoinQueue, "1"));
        d.Connection.Disconnect();
        // Once QueueC's peer is gone at the master, QueueB queueing for 1 hole must not start a
        // game with it, so only the earlier game runs.
        Assert.True(Until(() => MasterPeer("QueueC") == null));
        Assert.Equal(ResponseStatus.Success, Send(b, MsfMessageTypes.JoinQueue, "1"));
        Assert.Single(GameServerStandIn.running);
    }

    [Fact]
    public void LeaveQueueByLeaveButtonBackButtonOrAfter300Seconds()
    {
        Start();
        Queue(18);
        PlayClick();
        // After 1.5 seconds, the waiting text shows whole seconds: 1 sec.
        EngineLoop.AdvanceClock(1.5f);
        Assert.True(Until(() => c.queueWaitingText.text == "1 sec"));
        Click(c.waitingPanel, "CancelButton");
        Assert.True(Until(() => State() == "BetweenGames" && c.duelPanel.activeSelf && !c.waitingPanel.activeSelf));

        PlayClick();
        // DuelBack acts only from the Duel panel, so that panel is set first; the click leaves the
        // queue and goes to the play menu.
        Menu3DButton.currentPanel = Menu3DButton.Panel.Duel;
        Scenes.MenuRoot.transform.Find("Menu3DButtons/DuelBack").GetComponent<Menu3DButton>().OnPointerClick(null);
        Assert.True(Until(() => State() == "BetweenGames" && Menu3DButton.currentPanel == Menu3DButton.Panel.PlayMenu));
        Assert.Equal("duelToPlay", Kamera3DMenu.instance.animator.lastTrigger);

        PlayClick();
        // After 300 seconds the client gives up; a later 18-hole join by QueueB that starts no
        // game shows that QueueA has left the queue.
        EngineLoop.AdvanceClock(300);
        Assert.True(Until(() => State() == "BetweenGames" && Logged("We could not find game for you in 300 seconds")));
        Assert.True(c.duelPanel.activeSelf && !c.waitingPanel.activeSelf);
        Assert.Equal(ResponseStatus.Success, Send(b, MsfMessageTypes.JoinQueue, "18"));
        Assert.Empty(GameServerStandIn.running);
    }

    [Fact]
    public void PlayWhileQueuedOrOfflineIsRefused()
    {
        Start();
        PlayClick();
        // A second Play while already queued is refused with a dialog, and Play while offline
        // leaves the state at Offline.
        c.OnPlayClick();
        Assert.True(Logged("Dialog: Something went wrong, try again"));
        c.GoToStateOffline();
        c.OnPlayClick();
        Assert.True(Logged("Dialog: You have to go online in order to play!"));
        Assert.Equal("Offline", State());
    }

    [Fact]
    public void UnreachableGameServerGivesUpAfter15Seconds()
    {
        Start();
        // Port 0 lets the system pick a free port, and stopping the listener leaves nothing on it,
        // so the connection attempt cannot succeed.
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        // The details are sent straight from QueueA's peer at the master, so no match is needed.
        MasterPeer("QueueA").SendMessage(MessageHelper.Create(MsfMessageTypes.GameServerMatchDetails,
            new GameServerMatchDetailsPacket { MachineId = "127.0.0.1", AssignedPort = port, GamePort = port, Type = MatchType.Normal }));
        Assert.True(Until(() => State() == "ConnectingToGameServer"));
        // After 15 seconds of clock, the client stops trying and returns to the duel panel.
        EngineLoop.AdvanceClock(15);
        Assert.True(Until(() => State() == "BetweenGames"));
        Assert.True(Logged("Dialog: Failed to connect to game server"));
        Assert.True(LobbyPanelManager.singleton.panels.activeSelf && c.duelPanel.activeSelf);
    }

    [Fact]
    public void GameLeftByEndButtonOrLostGameServerReturnsToMenu()
    {
        Start();
        var server = Play(1);
        // Two ways out of a running game: the end button, and the game server closing through its
        // private Close method, called by reflection.
        c.GameEndButtonClick();
        Assert.True(Until(() => State() == "BetweenGames" && SceneManager.GetActiveScene().name == Scenes.Menu));

        server = Play(1);
        typeof(GameServerStandIn).GetMethod("Close", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(server, null);
        Assert.True(Until(() => State() == "BetweenGames" && SceneManager.GetActiveScene().name == Scenes.Menu));
        Assert.True(Logged("Disconnected from game server"));
    }

    [Fact]
    public void MatchEndRatesHoleCountsEloWithK32AndDraws()
    {
        Start();
        // QueueA starts at 1200 for 9 holes and 1100 for 1 hole; QueueB keeps 1000.
        Db("UPDATE accounts SET elo9 = @p0, elo1 = @p1 WHERE username = @p2", 1200, 1100, "QueueA");
        // QueueB wins. QueueA's expected score is 1 / (1 + 10^((1000 - 1200) / 400)) ≈ 0.76, so it
        // loses 32 × 0.76 ≈ 24.3 and shows 1176. QueueB gains the same and stores 1024, and its
        // elo18 is untouched.
        Play(9).EndGame("QueueB");
        Assert.True(Until(() => c.statsManager.elo9Text.text == "1176"));
        Assert.Equal("0 (0%)", c.statsManager.wonText.text);
        Assert.Equal(1024, Db("SELECT elo9 FROM accounts WHERE username = @p0", "QueueB"));
        Assert.Equal(1, Db("SELECT won_games FROM accounts WHERE username = @p0", "QueueB"));
        Assert.Equal(1000, Db("SELECT elo18 FROM accounts WHERE username = @p0", "QueueB"));

        Assert.True(Until(() => State() == "BetweenGames"));
        var server = Play(1);
        b.Connection.Disconnect();
        Assert.True(Until(() => MasterPeer("QueueB") == null));
        // A null winner is a draw. With 1100 against 1000, QueueA's expected score is ≈ 0.64, so
        // it moves by 32 × (0.5 − 0.64) ≈ −4.5 to 1096, and QueueB moves to 1004 even though it
        // has disconnected.
        server.EndGame(null);
        Assert.True(Until(() => c.statsManager.elo1Text.text == "1096"));
        // Two games played in all.
        Assert.Equal("2", c.statsManager.gamesText.text);
        Assert.Equal(1004, Db("SELECT elo1 FROM accounts WHERE username = @p0", "QueueB"));
        Assert.Equal(2, Db("SELECT total_games FROM accounts WHERE username = @p0", "QueueB"));
    }

    [Fact]
    public void RatingUpdateForAnotherUserIsIgnored()
    {
        Start();
        var peer = MasterPeer("QueueA");
        // A packet naming another user is logged and dropped, leaving elo9 at 1000; one naming
        // QueueA updates the text and the account's total games property.
        peer.SendMessage(MessageHelper.Create(MsfMessageTypes.EloRatingUpdated, new EloRatingPacket { Username = "QueueB", Elo9 = 1500 }));
        Assert.True(Until(() => Logged("this packet is not for me")));
        Assert.Equal("1000", c.statsManager.elo9Text.text);
        peer.SendMessage(MessageHelper.Create(MsfMessageTypes.EloRatingUpdated, new EloRatingPacket { Username = "QueueA", Elo9 = 1300, TotalGames = 3 }));
        Assert.True(Until(() => c.statsManager.elo9Text.text == "1300"));
        Assert.Equal("3", Msf.Client.Auth.AccountInfo.Properties[EloDbMySQL.TOTAL_GAMES]);
    }
}
