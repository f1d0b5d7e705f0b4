using System.Linq;
using Barebones.MasterServer;
using MySqlConnector;
using UnityEngine;
using Xunit;

// Issue 3: connect, sign in and log in, offline play, version check, the statistics, the master's start panel.
public class LoginTests : GameTest
{
    static DialogBoxUi Dialog => LobbyPanelManager.singleton.dialogBox;
    static bool Shows(string text) => Until(() => Dialog.IsOpen && Dialog.Current.Message.Contains(text));
    static string[] Buttons => new[] { Dialog.Current.Button1Text, Dialog.Current.Button2Text, Dialog.Current.Button3Text };
    static bool Greyed(Menu3DButton b) => b.GetComponentInChildren<MeshRenderer>().material.color != Color.white;
    static bool Online() => Until(() => State() == "BetweenGames");

    [Fact]
    public void LoginCreatesTheAccountAndShowsTheOnlineMenu()
    {
        Forget("L3Ann");
        Master();
        var c = Client("L3Ann");
        Assert.True(Logged("Connecting to the server") && Logged("Logging in"));
        Assert.Equal("Online", ClientFriendsController.singleton.statusText.text);
        Assert.False(c.goOnlineButton.gameObject.activeSelf);
        Assert.DoesNotContain(c.onlineButtons, Greyed);
        Assert.Equal("L3Ann", PlayerPrefs.GetString(PlayerPrefsConstants.USERNAME));
        var s = c.statsManager;
        Assert.Equal(new[] { "0", "0", "1000", "1000", "1000" }, new[] { s.gamesText, s.wonText, s.elo1Text, s.elo9Text, s.elo18Text }.Select(t => t.text));
        Assert.False(LobbyPanelManager.singleton.loading.IsOpen);
        Assert.False(Logged("new version"));
    }

    // A later login reads the stored account; the menu's statistics button shows it.
    [Fact]
    public void StatisticsButtonShowsTheStoredAccount()
    {
        Forget("L3Cat");
        Master();
        Msf.Server.DbAccessors.GetAccessor<EloDbMySQL>().GetOrCreateAccount("L3Cat");
        using (var db = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=minigolf;User ID=minigolf;Password=minigolf"))
        {
            db.Open();
            var cmd = new MySqlCommand("UPDATE accounts SET total_games=@g, won_games=@w, elo1=@e1, elo9=@e9, elo18=@e18 WHERE username=@n", db);
            foreach (var (k, v) in new (string, object)[] { ("@g", 4), ("@w", 1), ("@e1", 1010), ("@e9", 1020), ("@e18", 1030), ("@n", "L3Cat") })
                cmd.Parameters.AddWithValue(k, v);
            cmd.ExecuteNonQuery();
        }
        var s = Client("L3Cat").statsManager;
        Assert.False(s.panel.activeSelf);
        Object.FindObjectsOfType<Menu3DButton>().First(b => b.menuToHs).OnPointerClick(null);
        Assert.True(s.panel.activeSelf);
        Assert.Equal(new[] { "4", "1 (25%)", "1010", "1020", "1030" }, new[] { s.gamesText, s.wonText, s.elo1Text, s.elo9Text, s.elo18Text }.Select(t => t.text));
    }

    // No internet: Retry checks again; Play offline while connected, then the go-online button logs in.
    [Fact]
    public void NoInternetOffersRetryAndOfflinePlay()
    {
        Forget("L3Dan");
        Master();
        Application.internetReachability = NetworkReachability.NotReachable;
        var c = Client("L3Dan", waitForLogin: false);
        Assert.True(Shows("No internet connection"));
        Assert.Equal("Retry", Buttons[0]);
        Dialog.Click(1);
        Assert.True(Shows("No internet connection"));
        Dialog.Click(2);
        Assert.Equal("Offline", State());
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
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
        Forget("L3Eve");
        Master();
        var other = User("L3Eve");
        Client("L3Eve", waitForLogin: false);
        Assert.True(Shows("already logged in"));
        Assert.Equal("Retry", Buttons[0]);
        other.Connection.Disconnect();
        Assert.True(Until(() => !Object.FindObjectOfType<AuthModule>().IsUserLoggedIn("L3Eve")));
        Dialog.Click(1);
        Assert.True(Online());
    }

    // No master: a try each second, the timeout's dialog, offline play, then the go-online button.
    [Fact]
    public void NoMasterRetriesThenOffersOfflinePlay()
    {
        Forget("L3Fay");
        PlayerPrefs.SetString(PlayerPrefsConstants.USERNAME, "L3Old");
        var c = Client("L3Fay", waitForLogin: false);
        Assert.True(Until(() => Logged(Scenes.Port + "\" 2s")));
        EngineLoop.AdvanceClock(10);
        Assert.True(Shows("Can't connect to server"));
        Assert.Equal(new[] { "Retry", "Play offline", null }, Buttons);
        Dialog.Click(2);
        Assert.Equal("Offline", ClientFriendsController.singleton.statusText.text);
        Assert.All(c.onlineButtons, b => Assert.True(Greyed(b)));
        Assert.True(c.goOnlineButton.gameObject.activeSelf);
        Assert.Equal("L3Old", ReklamySkript.uzivatelskeMeno);
        c.OnPlayClick();
        Assert.True(Shows("You have to go online in order to play!"));
        Dialog.Close();
        Master();
        c.goOnlineButton.onClick.Invoke();
        Assert.True(Online());
        Assert.Equal("L3Fay", Msf.Client.Auth.AccountInfo.Username);
        Assert.False(c.goOnlineButton.gameObject.activeSelf);
    }

    [Fact]
    public void LostMasterOffersConnectOrOffline()
    {
        Forget("L3Gus");
        Master();
        Client("L3Gus");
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
        Forget("L3Hal");
        Master();
        VersionChecker.version = 2f;
        try
        {
            Client("L3Hal", waitForLogin: false);
            Assert.True(Shows("A new version 1 is available"));
        }
        finally { VersionChecker.version = 1f; }
    }

    [Fact]
    public void StartPanelSetsTheMatchmakerAndHidesWhileRunning()
    {
        Master();
        var s = Scenes.Starter;
        Assert.True(Until(() => !s.StartMasterButton.gameObject.activeSelf));
        MasterServerBehaviour.StopServer();
        Assert.True(Until(() => s.StartMasterButton.gameObject.activeSelf));
        s.hraci.text = "3";
        s.edicie.text = "4";
        s.StartMasterButton.onClick.Invoke();
        Assert.True(Until(() => MasterServerBehaviour.IsMasterRunning && !s.StartMasterButton.gameObject.activeSelf));
        Assert.Equal((3, 4), (s.matchmaker.PlayersPerMatch, s.matchmaker.pocetEdicii));
    }
}
