/*
 * Drives Alice's menu client through its friends, challenge and lobby-invite screens while Bob's
 * requests play the other side, and checks both what Alice's panels show and what Bob is pushed.
 * Each test calls Friends first: it starts the master and both users, records Bob's pushes in got
 * and makes the two friends through Alice's accept click. Got then waits for and returns the
 * newest recorded push of one code, and the helpers below reach Alice's friend row, popup, waiting
 * panel and dialog box through the controllers' singletons.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MessageCodeMsf;

// Challenges and lobby invites: the menu client is ChallengeAlice, her friend ChallengeBob a driven socket.
public class ChallengeTests : GameTest
{
    const string A = "ChallengeAlice", B = "ChallengeBob";
    MsfClient bob;
    /// <summary>
    /// Pushes in arrival order; Got returns the last of a code, so after a second challenge it
    /// gives the newest packet.
    /// </summary>
    readonly List<IIncommingMessage> got = new List<IIncommingMessage>();

    void Friends()
    {
        Forget(A, B);
        Master();
        Client(A);
        bob = User(B);
        // Only these seven codes are recorded, so Got on any other code fails its assertion.
        foreach (var op in new[] { ChallengeFriend, ChallengeAccept, ChallengeFailed, ChallengeCanceled, InviteFriend, GameServerMatchDetails, ChangeUserStatus })
            bob.Connection.SetHandler((short)op, got.Add);
        // Bob sends the friend request, Alice's request row appears and is accepted by its click,
        // and Row becomes non-null once her friends list holds Bob.
        Assert.Equal(ResponseStatus.Success, Ask(bob, (short)SendFriendRequest, new FriendsPacket { Friend1 = B, Friend2 = A }).status);
        Assert.True(Until(() => ClientFriendsController.singleton.requestParent.GetComponentInChildren<RequestElement>() != null));
        ClientFriendsController.singleton.requestParent.GetComponentInChildren<RequestElement>().OnAcceptClick();
        Assert.True(Until(() => Row() != null));
    }

    IIncommingMessage Got(MessageCodeMsf op)
    {
        // The assertion message names the missing code, e.g. "push ChallengeAccept".
        Assert.True(Until(() => got.Exists(m => m.OpCode == (short)op)), "push " + op);
        return got.Last(m => m.OpCode == (short)op);
    }

    static FriendElement Row() => ClientFriendsController.singleton.friendsParent.GetComponentsInChildren<FriendElement>().FirstOrDefault(f => f.usernameText.text == B);
    /// <summary>
    /// Transform.Find returns null for an unknown path, so a wrong path fails the test with a
    /// NullReferenceException rather than an assertion.
    /// </summary>
    static void Click(Component c, string path) => c.transform.Find(path).GetComponent<Button>().onClick.Invoke();
    static WaitingPanel Waiting => MSFClientController.singleton.challengeWaitingPanel;
    static PopupPanelManager Popup => ClientFriendsController.singleton.popupPanel;
    static string Dialog() => LobbyPanelManager.singleton.dialogBox.Current?.Message;
    /// <summary>
    /// With MapIndex 1 and HoleIndex 3, Alice's popup reads "Map 2, 9 holes from hole 3" while the
    /// server log says "map 1, start hole 3", so only the map is shown 1-based.
    /// </summary>
    static ChallengePacket FromBob() => new ChallengePacket { UserFrom = B, UserTo = A, MapIndex = 1, HoleIndex = 3, PocetJamiek = 9, IsRandom = true };

    /// <summary>
    /// Bob creates and joins a classic lobby named ChallengeRoom and its id is returned once the
    /// callback has given the lobby.
    /// </summary>
    int BobsLobby()
    {
        JoinedLobby lobby = null;
        bob.Lobbies.CreateAndJoin(LobbyFactories.CLASSIC_LOBBY, new Dictionary<string, string> { { MsfDictKeys.LobbyName, "ChallengeRoom" } }, (l, e) => lobby = l);
        Assert.True(Until(() => lobby != null));
        return lobby.Id;
    }

    // Alice's row button, then the challenge panel's button.
    static void Challenge()
    {
        Row().OnChallengeClick();
        Click(ClientFriendsController.singleton.challengePanel, "Window/ChallengeButton");
    }

    [Fact]
    public void ChallengeReachesTheFriendWithMapAndHolesAndTheChallengerWaitsThenSeesTheAccept()
    {
        Friends();
        // These picks, map 1, start hole 3 and 9 holes, must come back unchanged in the packet Bob
        // receives.
        MapManager.singleton.OnMapClickIndex(1);
        MapManager.singleton.SetStartHole(3);
        MapManager.singleton.SetPocetJamiek(9);
        Row().OnChallengeClick();
        Assert.True(ClientFriendsController.singleton.challengePanel.gameObject.activeSelf);
        Assert.Equal("Challenge " + B, ClientFriendsController.singleton.challengePanel.Title.text);
        Click(ClientFriendsController.singleton.challengePanel, "Window/ChallengeButton");
        var p = Got(ChallengeFriend).Deserialize(new ChallengePacket());
        Assert.Equal((A, B, 1, 3, 9), (p.UserFrom, p.UserTo, p.MapIndex, p.HoleIndex, p.PocetJamiek));
        Assert.True(Until(() => Waiting.gameObject.activeSelf && Waiting.text.text == "Waiting for " + B + "..."));

        // Bob answers by sending the received packet straight back under ChallengeAccept.
        Assert.Equal(ResponseStatus.Success, Ask(bob, (short)ChallengeAccept, p).status);
        Assert.True(Until(() => Waiting.text.text == B + " accepted the challenge!" && State() == "ConnectedToGameServer"));
        // The accept text stays up until the clock moves on; 2.5 seconds lets the panel close.
        EngineLoop.AdvanceClock(2.5f);
        Assert.True(Until(() => !Waiting.gameObject.activeSelf));
    }

    [Fact]
    public void AcceptFromThePopupStartsAChallengeMatchThatBothJoin()
    {
        Friends();
        Assert.Equal(ResponseStatus.Success, Ask(bob, (short)ChallengeFriend, FromBob()).status);
        Assert.True(Until(() => Popup.popup.activeSelf));
        Assert.Equal(B + " challenges you!\nMap 2, 9 holes from hole 3, random", Popup.text.text);
        Click(Popup.popup.transform, "AcceptButton");
        Assert.Equal(A, Got(ChallengeAccept).AsString());
        var d = Got(GameServerMatchDetails).Deserialize(new GameServerMatchDetailsPacket());
        Assert.Equal(MatchType.Challenge, d.Type);
        var server = GameServerStandIn.running.Single(s => s.Port == d.AssignedPort);
        Assert.Equal(new[] { B, A }, server.Players);
        Assert.True(Logged("Challenge match of 9 holes, map 1, start hole 3, random True"));
        Assert.True(Until(() => State() == "ConnectedToGameServer" && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Scenes.Connection));
        // Bob must also be pushed Alice's status change to InGame.
        Assert.True(Until(() => got.Exists(m => m.OpCode == (short)ChangeUserStatus && m.Deserialize(new FriendPacket()).Status == FriendStatus.InGame)));
        Assert.False(Popup.popup.activeSelf);
        // the accepter waits for the server, then connects
        Assert.InRange(Log.FindIndex(l => l.Contains("Loading: Challenge accepted!")), 0, Log.FindIndex(l => l.Contains("Loading: Connecting to game...")));
        // After 20 seconds of clock no dialog may show and the loading panel must be closed.
        EngineLoop.AdvanceClock(20);
        EngineLoop.RunFor(0.3f);
        Assert.Null(Dialog());
        Assert.False(LobbyPanelManager.singleton.loading.IsOpen);
    }

    [Fact]
    public void DeclineIsAnsweredAndTellsTheChallengerAndPopupsShowInTurn()
    {
        Friends();
        Ask(bob, (short)ChallengeFriend, FromBob());
        // The invite, for lobby 999, arrives while the challenge popup is open and must wait until
        // that popup is answered.
        Ask(bob, (short)InviteFriend, new LobbyInvitePacket { UserFrom = B, UserTo = A, LobbyID = 999, LobbyName = "Nowhere" });
        Assert.True(Until(() => Popup.popup.activeSelf));
        Assert.StartsWith(B + " challenges you!", Popup.text.text);
        Click(Popup.popup.transform, "DeclineButton");
        Assert.Equal(A, Got(ChallengeFailed).AsString());
        Assert.True(Until(() => Popup.text.text == B + " invites you to lobby Nowhere"));
        Click(Popup.popup.transform, "DeclineButton");
        Assert.False(Popup.popup.activeSelf);

        Challenge();
        var p = Got(ChallengeFriend).Deserialize(new ChallengePacket());
        // A decline reaches Alice as ChallengeFailed carrying her own packet, and her waiting
        // panel then hides its cancel button.
        Assert.Equal(ResponseStatus.Success, Ask(bob, (short)ChallengeFailed, p).status);
        Assert.True(Until(() => Waiting.text.text == B + " declined the challenge"));
        Assert.False(Waiting.cancelButton.activeSelf);
        EngineLoop.AdvanceClock(2.5f);
        Assert.True(Until(() => !Waiting.gameObject.activeSelf));
        Assert.Null(Dialog());
        // Declining the invite must not join any lobby.
        Assert.Null(Msf.Client.Lobbies.LastJoinedLobby);
    }

    [Fact]
    public void CancelClosesTheWaitingPanelAndTheFriendsPopup()
    {
        Friends();
        Challenge();
        Assert.True(Until(() => Waiting.gameObject.activeSelf));
        Click(Waiting, "CancelButton");
        Assert.Equal(A, Got(ChallengeCanceled).Deserialize(new ChallengePacket()).UserFrom);
        Assert.True(Until(() => !Waiting.gameObject.activeSelf));

        Ask(bob, (short)ChallengeFriend, FromBob());
        Assert.True(Until(() => Popup.popup.activeSelf));
        // Bob withdrawing his challenge must close the popup Alice has not yet answered.
        Assert.Equal(ResponseStatus.Success, Ask(bob, (short)ChallengeCanceled, FromBob()).status);
        Assert.True(Until(() => !Popup.popup.activeSelf));
    }

    [Fact]
    public void ChallengeAndAcceptLeaveTheQueueOrTheLobbyFirst()
    {
        Friends();
        // Alice first enters the matchmaking queue; the challenge must take her out of it, leaving
        // her BetweenGames with the duel panel shown.
        MSFClientController.singleton.OnPlayClick();
        Assert.True(Until(() => MSFClientController.singleton.waitingPanel.activeSelf));
        Challenge();
        Got(ChallengeFriend);
        Assert.Equal("BetweenGames", State());
        Assert.True(MSFClientController.singleton.duelPanel.activeSelf);

        int id = BobsLobby();
        // Alice joins Bob's lobby, so accepting the next challenge must leave it before the match.
        MSFClientController.singleton.JoinLobby(id, false);
        Assert.True(Until(() => Msf.Client.Lobbies.LastJoinedLobby?.Id == id));
        Ask(bob, (short)ChallengeFriend, FromBob());
        Assert.True(Until(() => Popup.popup.activeSelf));
        Click(Popup.popup.transform, "AcceptButton");
        Assert.True(Until(() => State() == "ConnectedToGameServer"));
        Assert.True(Msf.Client.Lobbies.LastJoinedLobby.HasLeft);
    }

    [Fact]
    public void FriendWhoLeftGivesErrorsToChallengeAndAccept()
    {
        Friends();
        Ask(bob, (short)ChallengeFriend, FromBob());
        Assert.True(Until(() => Popup.popup.activeSelf));
        // Bob drops while his challenge popup is still open, so Alice's accept goes to an offline
        // user.
        bob.Connection.Disconnect();
        Assert.True(Until(() => Row().status == FriendStatus.Offline));
        Click(Popup.popup.transform, "AcceptButton");
        Assert.True(Until(() => Dialog() == "Your opponent is not logged in"));
        LobbyPanelManager.singleton.dialogBox.Close();

        Challenge();
        Assert.True(Until(() => Dialog() == "Something went wrong. Can't challenge friend, try again later"));
        Assert.False(Waiting.gameObject.activeSelf);
        // A failed challenge must not start any game server.
        Assert.Empty(GameServerStandIn.running);
    }

    [Fact]
    public void InviteOutsideALobbyIsRefusedInsideOneReachesTheFriendWhoseAcceptJoins()
    {
        Friends();
        // With no lobby joined, inviting is refused locally with a dialog.
        Row().OnInviteClick();
        Assert.True(Until(() => Dialog() == "You are not in lobby, join or create one, then invite your friend"));
        LobbyPanelManager.singleton.dialogBox.Close();

        int id = BobsLobby();
        Ask(bob, (short)InviteFriend, new LobbyInvitePacket { UserFrom = B, UserTo = A, LobbyID = id, LobbyName = "ChallengeRoom" });
        Assert.True(Until(() => Popup.text.text == B + " invites you to lobby ChallengeRoom"));
        Click(Popup.popup.transform, "AcceptButton");
        Assert.True(Until(() => Msf.Client.Lobbies.LastJoinedLobby?.Id == id));

        // Now inside Bob's lobby, Alice's invite must carry its id and name to Bob.
        Row().OnInviteClick();
        var p = Got(InviteFriend).Deserialize(new LobbyInvitePacket());
        Assert.Equal((A, B, id, "ChallengeRoom"), (p.UserFrom, p.UserTo, p.LobbyID, p.LobbyName));
        bob.Connection.Disconnect();
        Assert.True(Until(() => Row().status == FriendStatus.Offline));
        // Once Bob is offline, the same invite gives an error dialog instead.
        Row().OnInviteClick();
        Assert.True(Until(() => Dialog() == "User is not logged in"));
    }
}
