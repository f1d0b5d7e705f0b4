/*
 * Exercises the menu client's login and the master's start panel. It covers a first login that
 * creates the account and stored statistics. It also covers the dialogs for no internet, no
 * signed-in name, a duplicate login, no master, a lost master and a version mismatch, with the
 * buttons each dialog offers. Shows waits until the menu's dialog is open with a message
 * containing the text. Buttons lists the dialog's three labels, with null for an unused one.
 * Online waits for the BetweenGames state, read by reflection in GameTest.State.
 */
using System.Linq;
using Barebones.MasterServer;
using MySqlConnector;
using UnityEngine;
using Xunit;

// Login: connect, sign in and log in, offline play, version check, the statistics, the master's start panel.
public class LoginTests : GameTest
{
    static DialogBoxUi Dialog => LobbyPanelManager.singleton.dialogBox;
    static bool Shows(string text) => Until(() => Dialog.IsOpen && Dialog.Current.Message.Contains(text));
    static string[] Buttons => new[] { Dialog.Current.Button1Text, Dialog.Current.Button2Text, Dialog.Current.Button3Text };
    /// <summary>
    /// Online-only buttons are greyed by tinting their mesh material away from white.
    /// </summary>
    static bool Greyed(Menu3DButton b) => b.GetComponentInChildren<MeshRenderer>().material.color != Color.white;
    static bool Online() => Until(() => State() == "BetweenGames");

    [Fact]
    public void LoginCreatesTheAccountAndShowsTheOnlineMenu()
    {
        Forget("LoginAnn");
        Master();
        var c = Client("LoginAnn");
        Assert.True(Logged("Connecting to the server") && Logged("Logging in"));
        Assert.Equal("Online", ClientFriendsController.singleton.statusText.text);
        Assert.False(c.goOnlineButton.gameObject.activeSelf);
        Assert.DoesNotContain(c.onlineButtons, Greyed);
        Assert.Equal("LoginAnn", PlayerPrefs.GetString(PlayerPrefsConstants.USERNAME));
        var s = c.statsManager;
        // A new account starts with 0 games, 0 won and 1000 for each of the three ratings.
        Assert.Equal(new[] { "0", "0", "1000", "1000", "1000" }, new[] { s.gamesText, s.wonText, s.elo1Text, s.elo9Text, s.elo18Text }.Select(t => t.text));
        Assert.False(LobbyPanelManager.singleton.loading.IsOpen);
        Assert.False(Logged("new version"));
    }

    // A later login reads the stored account; the menu's statistics button shows it.
    [Fact]
    public void StatisticsButtonShowsTheStoredAccount()
    {
        Forget("LoginCat");
        Master();
        // Creates the account through the master's accessor, then overwrites its figures directly
        // in the table.
        Msf.Server.DbAccessors.GetAccessor<EloDbMySQL>().GetOrCreateAccount("LoginCat");
        using (var db = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=minigolf;User ID=minigolf;Password=minigolf"))
        {
            db.Open();
            var cmd = new MySqlCommand("UPDATE accounts SET total_games=@g, won_games=@w, elo1=@e1, elo9=@e9, elo18=@e18 WHERE username=@n", db);
            foreach (var (k, v) in new (string, object)[] { ("@g", 4), ("@w", 1), ("@e1", 1010), ("@e9", 1020), ("@e18", 1030), ("@n", "LoginCat") })
                cmd.Parameters.AddWithValue(k, v);
            cmd.ExecuteNonQuery();
        }
        var s = Client("LoginCat").statsManager;
        Assert.False(s.panel.activeSelf);
        Object.FindObjectsOfType<Menu3DButton>().First(b => b.menuToHs).OnPointerClick(null);
        Assert.True(s.panel.activeSelf);
        // The won figure includes the share of games played: 1 of 4 shows as "1 (25%)".
        Assert.Equal(new[] { "4", "1 (25%)", "1010", "1020", "1030" }, new[] { s.gamesText, s.wonText, s.elo1Text, s.elo9Text, s.elo18Text }.Select(t => t.text));
    }

    // No internet: Retry checks again; Play offline while connected, then the go-online button logs in.
    [Fact]
    public void NoInternetOffersRetryAndOfflinePlay()
    {
        Forget("LoginDan");
        Master();
        // Reachability is set before the client starts, so the first check fails.
        Application.internetReachability = NetworkReachability.NotReachable;
        var c = Client("LoginDan", waitForLogin: false);
        Assert.True(Shows("No internet connection"));
        Assert.Equal("Retry", Buttons[0]);
        // Retry checks again and, still unreachable, shows the same dialog; button 2 then switches
        // to offline play.
        Dialog.Click(1);
        Assert.True(Shows("No internet connection"));
        Dialog.Click(2);
        Assert.Equal("Offline", State());
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // With reachability restored, the go-online button logs in without any connect failure.
        c.goOnlineButton.onClick.Invoke();
        Assert.True(Online());
        Assert.False(Logged("Can't connect"));
    }

    [Fact]
    public void NoSignedInNameOffersThreeWays()
    {
        Master();
        Client("", waitForLogin: false);
        Assert.True(Shows("You must be logged in"));
        Assert.Equal(new[] { "Play offline", "Google play games", "Retry" }, Buttons);
        // Retry and the store link each bring the same dialog back; only Play offline leaves it.
        Dialog.Click(3);
        Assert.True(Shows("You must be logged in"));
        Dialog.Click(2);
        Assert.Contains("play.google.com", Application.lastURL);
        Assert.True(Shows("You must be logged in"));
        Dialog.Click(1);
        Assert.Equal("Offline", State());
    }

    [Fact]
    public void FailedLoginShowsTheErrorWithRetry()
    {
        Forget("LoginEve");
        Master();
        // A socket is already logged in as LoginEve, so the menu login is refused until that
        // socket disconnects and the master's auth module no longer lists the name.
        var other = User("LoginEve");
        Client("LoginEve", waitForLogin: false);
        Assert.True(Shows("already logged in"));
        Assert.Equal("Retry", Buttons[0]);
        other.Connection.Disconnect();
        Assert.True(Until(() => !Object.FindObjectOfType<AuthModule>().IsUserLoggedIn("LoginEve")));
        Dialog.Click(1);
        Assert.True(Online());
    }

    // No master: a try each second, the timeout's dialog, offline play, then the go-online button.
    [Fact]
    public void NoMasterRetriesThenOffersOfflinePlay()
    {
        Forget("LoginFay");
        // A name stored by an earlier session; the offline assertions expect it in
        // ReklamySkript.uzivatelskeMeno.
        PlayerPrefs.SetString(PlayerPrefsConstants.USERNAME, "LoginOld");
        var c = Client("LoginFay", waitForLogin: false);
        // Waits for a logged connect line that names the port followed by 2s, then moves the
        // engine clock 10 seconds on to reach the timeout's dialog.
        Assert.True(Until(() => Logged(Scenes.Port + "\" 2s")));
        EngineLoop.AdvanceClock(10);
        Assert.True(Shows("Can't connect to server"));
        Assert.Equal(new[] { "Retry", "Play offline", null }, Buttons);
        // Play offline greys every online button and shows the go-online button.
        Dialog.Click(2);
        Assert.Equal("Offline", ClientFriendsController.singleton.statusText.text);
        Assert.All(c.onlineButtons, b => Assert.True(Greyed(b)));
        Assert.True(c.goOnlineButton.gameObject.activeSelf);
        Assert.Equal("LoginOld", ReklamySkript.uzivatelskeMeno);
        // Play needs a connection, so offline it only shows a dialog.
        c.OnPlayClick();
        Assert.True(Shows("You have to go online in order to play!"));
        Dialog.Close();
        // The master is built only now, so the go-online login reaches it, and the account name is
        // the one the client was started with, not the stored one.
        Master();
        c.goOnlineButton.onClick.Invoke();
        Assert.True(Online());
        Assert.Equal("LoginFay", Msf.Client.Auth.AccountInfo.Username);
        Assert.False(c.goOnlineButton.gameObject.activeSelf);
    }

    [Fact]
    public void LostMasterOffersConnectOrOffline()
    {
        Forget("LoginGus");
        Master();
        Client("LoginGus");
        // Stopping the master while logged in shows the disconnect dialog; once the master is
        // rebuilt, Connect logs back in.
        MasterServerBehaviour.StopServer();
        Assert.True(Shows("Disconnected from server"));
        Assert.Equal(new[] { "Connect", "Play offline", null }, Buttons);
        Master();
        Dialog.Click(1);
        Assert.True(Online());
    }

    [Fact]
    public void AnotherMasterVersionAsksForUpdate()
    {
        Forget("LoginHal");
        Master();
        // The client reports version 2 against the 1 named in the dialog; finally restores the
        // static value for later tests.
        VersionChecker.version = 2f;
        try
        {
            Client("LoginHal", waitForLogin: false);
            Assert.True(Shows("A new version 1 is available"));
        }
        finally { VersionChecker.version = 1f; }
    }

    [Fact]
    public void StartPanelSetsTheMatchmakerAndHidesWhileRunning()
    {
        Master();
        var s = Scenes.Starter;
        // The start button is hidden while the master runs and shown again after it stops.
        Assert.True(Until(() => !s.StartMasterButton.gameObject.activeSelf));
        MasterServerBehaviour.StopServer();
        Assert.True(Until(() => s.StartMasterButton.gameObject.activeSelf));
        s.hraci.text = "3";
        s.edicie.text = "4";
        s.StartMasterButton.onClick.Invoke();
        Assert.True(Until(() => MasterServerBehaviour.IsMasterRunning && !s.StartMasterButton.gameObject.activeSelf));
        // The values typed into hraci and edicie reach the matchmaker when the master is started
        // from the panel.
        Assert.Equal((3, 4), (s.matchmaker.PlayersPerMatch, s.matchmaker.pocetEdicii));
    }
}
