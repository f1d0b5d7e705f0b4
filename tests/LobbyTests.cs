/*
 * Exercises lobbies from the menu client LobbyAnn and from socket users: creating a lobby through
 * the window, listing it, joining, leaving, kicking, readiness and starting a game. Create and
 * UserIn return only after the user's seat shows in the room's player list, so later steps can
 * read seats at once. Seat returns null while a player is not seated. The master's lobby objects
 * are read through LobbiesModule, so tests compare what the menu shows with the master's members
 * and state. The explicit Dispose resets two static settings changed by the create test before the
 * base cleanup runs.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using Xunit;

/// <summary>
/// Listing IDisposable again lets the explicit Dispose below replace the base one for callers that
/// use the interface.
/// </summary>
public class LobbyTests : GameTest, System.IDisposable
{
    public LobbyTests() { Forget("LobbyAnn", "LobbyBob", "LobbyCid"); }

    // The create test's random setting and ball stay static: other tests start from the defaults.
    void System.IDisposable.Dispose()
    {
        // The statics are reset before the base Dispose, whose log assertion can throw, so they
        // are restored even when that assertion fails.
        RandomToggle.random = false;
        LobbyInfo.properties.Remove(LobbyInfo.BALL_INDEX_PROPERTY);
        Dispose();
    }

    static LobbiesModule Lobbies => Object.FindObjectOfType<LobbiesModule>();
    static DialogBoxUi Dialog => Object.FindObjectOfType<DialogBoxUi>();
    static LobbyPlayerList Room => LobbyPlayerList.singleton;
    /// <summary>
    /// Seats are matched by their GameObject name, which the tests expect to be the username.
    /// </summary>
    static LobbyPlayer Seat(string name) => Room.playerList.GetComponentsInChildren<LobbyPlayer>().FirstOrDefault(p => p.name == name);

    // The menu client creates a lobby through the create window.
    static BaseLobby Create(string name)
    {
        ServerListUI.instance.OnCreateGameClick();
        CreateServerUI.singleton.Name.text = name;
        CreateServerUI.singleton.OnCreateClick();
        Assert.True(Until(() => Room.JoinedLobby != null && Seat("LobbyAnn") != null), "created");
        // Returns the master's lobby for the id the menu joined, so tests can check its members
        // and state.
        return Lobbies.Lobbies[Room.JoinedLobby.Id];
    }

    static MsfClient UserIn(string name, BaseLobby lobby)
    {
        var u = User(name);
        bool done = false;
        // done is set only when the join returns a lobby, so a failed join makes the wait fail
        // instead of pass.
        u.Lobbies.JoinLobby(lobby.Id, (l, e) => done = l != null);
        Assert.True(Until(() => done && Seat(name) != null), "join " + name);
        return u;
    }

    /// <summary>
    /// Calls the 3D button's click handler directly, with no pointer data.
    /// </summary>
    static void Click3D(string name) => GameObject.Find(name).GetComponent<Menu3DButton>().OnPointerClick(null);

    [Fact]
    public void CreateMakesAClassicLobbyAndSeatsTheCreator()
    {
        Master(); Client("LobbyAnn");
        // Random and the ball index are set before creating the lobby, so the lobby's properties
        // and Ann's seat take them up.
        RandomToggle.random = true;
        LobbyInfo.SetBallIndex(1);
        var lobby = Create("Lobby room");
        Assert.IsType<CustomBaseLobby>(lobby);
        Assert.Equal(6, lobby.MaxPlayers);
        Assert.True(bool.Parse(lobby.Properties[CustomSpawner.IS_RANDOM]));
        Assert.Equal("Lobby room", Room.lobbyName.text);
        Assert.Equal(255, ((Color32)Room.random.color).a);
        var seat = Seat("LobbyAnn");
        // A classic lobby holds six players, and the creator sits in the last slot, child 5 of the
        // player list.
        Assert.Equal(Room.playerList.GetChild(5), seat.transform.parent);
        // Ball index 1 is drawn red, and the random icon shows at full alpha 255 when random is
        // on.
        Assert.True(Until(() => seat.ballIndex == 1));
        Assert.Equal(Color.red, seat.GetComponent<MeshRenderer>().material.color);
    }

    [Fact]
    public void ClassicNamesAnUnnamedLobbyAndDefaultsRandomOnlyWhereUnset()
    {
        Master(); Client("LobbyAnn");
        Create("");
        Assert.Equal("Untitled Lobby", Room.lobbyName.text);
        var bob = User("LobbyBob");
        JoinedLobby joined = null;
        // Bob's create passes no properties, so the lobby gets the default name and IS_RANDOM
        // "false".
        bob.Lobbies.CreateAndJoin(LobbyFactories.CLASSIC_LOBBY, new Dictionary<string, string>(), (l, e) => joined = l);
        Assert.True(Until(() => joined != null));
        Assert.Equal("Untitled Lobby", joined.LobbyName);
        Assert.Equal("false", joined.Properties[CustomSpawner.IS_RANDOM]);
    }

    [Fact]
    public void ServersButtonListsTheLobbies()
    {
        Master(); Client("LobbyAnn");
        var list = ServerListUI.instance;
        // Play and then Servers switch the 3D menu to the servers panel, whose list is empty at
        // first.
        Click3D("Play"); Click3D("Servers");
        Assert.Equal(Menu3DButton.Panel.Servers, Menu3DButton.currentPanel);
        Assert.True(Until(() => list.NoServersText.activeSelf && !list.loading.activeSelf));
        var bob = User("LobbyBob");
        bool made = false;
        bob.Lobbies.CreateAndJoin("Classic", new Dictionary<string, string> { { MsfDictKeys.LobbyName, "Lobby list" }, { CustomSpawner.LEVEL, "0" } }, (l, e) => made = l != null);
        Assert.True(Until(() => made));
        list.OnRefreshClick();
        Assert.True(Until(() => list.serverList.childCount == 1 && !list.NoServersText.activeSelf));
        var row = list.serverList.GetChild(0).GetComponent<ServerListItemUI>();
        Assert.Equal("Lobby list", row.Name.text);
        // One of six players is seated, and random was not set, so its icon is dimmed to
        // disabledAlpha.
        Assert.Equal("1/6", row.Players.text);
        Assert.Equal(LobbyPlayerList.disabledAlpha, ((Color32)row.RandomImg.color).a);
        Assert.False(row.LockImage.activeSelf);
    }

    [Fact]
    public void ServerListWithoutConnectionShowsItsDialog()
    {
        Master(); Client("LobbyAnn");
        // Once the master stops, the client loses its connection and a refresh can only show its
        // no-connection dialog, which is found through the log.
        MasterServerBehaviour.StopServer();
        Assert.True(Until(() => !Msf.Connection.IsConnected));
        ServerListUI.instance.OnRefreshClick();
        Assert.True(Logged("Dialog: No connection!"));
    }

    [Fact]
    public void JoinButtonOfARowJoinsTheLobby()
    {
        Master(); Client("LobbyAnn");
        var bob = User("LobbyBob");
        bool made = false;
        bob.Lobbies.CreateAndJoin("Classic", new Dictionary<string, string> { { MsfDictKeys.LobbyName, "Lobby join" } }, (l, e) => made = l != null);
        Assert.True(Until(() => made));
        ServerListUI.instance.OnRefreshClick();
        Assert.True(Until(() => ServerListUI.instance.serverList.childCount == 1));
        ServerListUI.instance.serverList.GetChild(0).GetComponent<ServerListItemUI>().JoinButton.onClick.Invoke();
        // Ann is seated beside Bob and the lobby panel opens; Bob, the lobby's creator, shows the
        // master icon.
        Assert.True(Until(() => Seat("LobbyAnn") != null && Seat("LobbyBob") != null && Menu3DButton.currentPanel == Menu3DButton.Panel.Lobby));
        Assert.Equal("Lobby join", Room.lobbyName.text);
        Assert.True(Seat("LobbyBob").masterIcon.activeSelf);
        Assert.False(Seat("LobbyAnn").masterIcon.activeSelf);
    }

    [Fact]
    public void JoinLeavesTheOldLobbyFirstAndAFailedJoinShowsTheError()
    {
        Master(); Client("LobbyAnn");
        var first = Create("Lobby first");
        var bob = User("LobbyBob");
        JoinedLobby second = null;
        bob.Lobbies.CreateAndJoin("Classic", new Dictionary<string, string>(), (l, e) => second = l);
        Assert.True(Until(() => second != null));
        // Ann is seated in her own lobby; joining Bob's lobby leaves it, and the first lobby no
        // longer exists on the master.
        MSFClientController.singleton.JoinLobby(second.Id, false);
        Assert.True(Until(() => Lobbies.Lobbies[second.Id].Members.ContainsKey("LobbyAnn")));
        Assert.False(Lobbies.Lobbies.ContainsKey(first.Id));
        // No lobby here has id 999, so the join fails and the master's error is shown in a dialog.
        MSFClientController.singleton.JoinLobby(999, false);
        Assert.True(Until(() => Dialog.IsOpen));
        Assert.Equal("Lobby was not found", Dialog.Current.Message);
    }

    [Fact]
    public void RoomShowsMembersReadinessBallsAndBackLeaves()
    {
        Master(); Client("LobbyAnn");
        Kamera3DMenu.instance.transform.rotation = Quaternion.Euler(0, 5.5f, 0); // a last step under 1 degree
        var lobby = Create("Lobby room");
        var bob = UserIn("LobbyBob", lobby);
        // Bob, the first to join after the creator, takes slot 0.
        Assert.Equal(Room.playerList.GetChild(0), Seat("LobbyBob").transform.parent);
        var cid = UserIn("LobbyCid", lobby);
        bool set = false;
        // Bob's ball property, set through the master, reaches Ann's view of his seat.
        bob.Lobbies.SetMyProperties(new Dictionary<string, string> { { LobbyInfo.BALL_INDEX_PROPERTY, "1" } }, (ok, e) => set = ok);
        Assert.True(Until(() => set && Seat("LobbyBob").ballIndex == 1));
        Assert.Equal(Color.red, Seat("LobbyBob").GetComponent<MeshRenderer>().material.color);
        Room.ReadyButton.onClick.Invoke();
        Assert.True(Until(() => Room.ReadyButtonTick.gameObject.activeSelf));
        // Ann's ready click shows the tick and switches her seat's indicator to the ready sprite.
        Assert.Same(Seat("LobbyAnn").statusReady, Seat("LobbyAnn").statusIndicator.sprite);
        bob.Lobbies.LastJoinedLobby.Leave();
        Assert.True(Until(() => Seat("LobbyBob") == null));
        bob.Lobbies.JoinLobby(lobby.Id, (l, e) => { });
        Assert.True(Until(() => Seat("LobbyBob") != null));
        // After leaving and joining again, Bob must get a free seat and not the one Cid holds.
        Assert.NotSame(Seat("LobbyCid").transform.parent, Seat("LobbyBob").transform.parent);
        bob.Connection.Disconnect(); cid.Connection.Disconnect();
        // Ann stays on the lobby panel after both sockets drop; Back returns to the play menu, and
        // the master then has no lobbies left.
        Assert.True(Until(() => Seat("LobbyBob") == null && Seat("LobbyCid") == null));
        Assert.True(Until(() => Menu3DButton.currentPanel == Menu3DButton.Panel.Lobby));
        Room.backButton.OnClick.Invoke();
        Assert.True(Until(() => Menu3DButton.currentPanel == Menu3DButton.Panel.PlayMenu));
        Assert.Empty(Lobbies.Lobbies);
    }

    [Fact]
    public void LobbyMasterKicksAMember()
    {
        Master(); Client("LobbyAnn");
        var lobby = Create("Lobby kick");
        var bob = UserIn("LobbyBob", lobby);
        string kicked = null;
        bob.Connection.SetHandler(MsfMessageTypes.MemberKicked, m => kicked = m.Deserialize(new LobbyKickMemberPacket()).MemberName);
        // As lobby master Ann kicks Bob: Bob is pushed MemberKicked with his own name, his seat
        // goes, and no dialog opens for Ann.
        Seat("LobbyBob").OnKickClick();
        Assert.True(Until(() => kicked == "LobbyBob" && Seat("LobbyBob") == null));
        Assert.False(lobby.Members.ContainsKey("LobbyBob"));
        Assert.False(Dialog.IsOpen);
    }

    [Fact]
    public void KickedPlayerLeavesAndAKickByAnotherMemberIsRefused()
    {
        Master(); Client("LobbyAnn");
        var bob = User("LobbyBob");
        JoinedLobby lobby = null;
        bob.Lobbies.CreateAndJoin("Classic", new Dictionary<string, string>(), (l, e) => lobby = l);
        Assert.True(Until(() => lobby != null));
        MSFClientController.singleton.JoinLobby(lobby.Id, false);
        Assert.True(Until(() => Seat("LobbyBob") != null));
        // Bob created this lobby and is its master, so Ann's kick is refused with a dialog.
        Seat("LobbyBob").OnKickClick();
        Assert.True(Until(() => Dialog.IsOpen));
        Assert.Equal("Can't kick player LobbyBob", Dialog.Current.Message);
        Dialog.Close();
        // Bob kicks Ann over the socket; Ann's menu marks the lobby as left and tells her in a
        // dialog, and only Bob remains.
        var (st, _) = Ask(bob, (short)MsfOpCodes.KickMemberFromLobby, new LobbyKickMemberPacket { LobbyID = lobby.Id, MemberName = "LobbyAnn" });
        Assert.Equal(ResponseStatus.Success, st);
        Assert.True(Until(() => Dialog.IsOpen && Room.JoinedLobby.HasLeft));
        Assert.Equal("You have been kicked from lobby", Dialog.Current.Message);
        Assert.Equal(new[] { "LobbyBob" }, Lobbies.Lobbies[lobby.Id].Members.Keys);
    }

    [Fact]
    public void GameStartsWhenEveryMemberIsReady()
    {
        Master(); Client("LobbyAnn");
        // The start hole set here is expected in the name of the loaded scene, Level0_Hole2.
        MapManager.singleton.SetStartHole(2);
        var lobby = Create("Lobby start");
        Room.ReadyButton.onClick.Invoke();
        Assert.True(Until(() => Room.ReadyButtonTick.gameObject.activeSelf));
        // Ann alone and ready leaves the lobby in Preparations; the game starts only after Bob
        // joins and is ready too.
        Assert.Equal(LobbyState.Preparations, lobby.State);
        var bob = UserIn("LobbyBob", lobby);
        bob.Lobbies.LastJoinedLobby.SetReadyStatus(true);
        Assert.True(Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Level0_Hole2"));
        Assert.Equal(LobbyState.GameInProgress, lobby.State);
        Assert.True(Until(() => State() == "ConnectedToGameServer"));
        // The logged line reports Ann's status as InGame.
        Assert.True(Until(() => Logged("user 'LobbyAnn', count: 0, status: InGame")));
        string error = null;
        // Joining after the game has started is refused with the master's error text.
        User("LobbyCid").Lobbies.JoinLobby(lobby.Id, (l, e) => error = e);
        Assert.True(Until(() => error != null));
        Assert.Equal("The game is already running", error);
    }
}
