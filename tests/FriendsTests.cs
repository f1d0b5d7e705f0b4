/*
 * Exercises the friends feature end to end with one menu client signed in as FriendsAnn and
 * further users logged in as sockets through GameTest.User. Those users send friend packets with
 * Ask and record the master's pushes with Listen. Ann's friend and request panels are read from
 * the active rows under ClientFriendsController's parents. Rows in the friends and friend_requests
 * tables are written directly to the database to set up a state before a login. Every assertion
 * that follows a send first waits on the engine loop with Until, because answers and pushes arrive
 * asynchronously.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using Barebones.Networking;
using MySqlConnector;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Friends: the menu client is FriendsAnn; the other users are driven sockets.
public class FriendsTests : GameTest
{
    /// <summary>
    /// Only FriendsAnn is the menu client; the other names are driven through User sockets as each
    /// test needs them.
    /// </summary>
    const string Ann = "FriendsAnn", Bob = "FriendsBob", Cid = "FriendsCid", Zed = "FriendsZed", Amy = "FriendsAmy";

    /// <summary>
    /// Runs before each test, so rows left by an earlier test or run cannot change the counts and
    /// orders asserted below; FriendsNobody is cleared too, so it stays a name with no account.
    /// </summary>
    public FriendsTests() { Forget(Ann, Bob, Cid, Zed, Amy, "FriendsNobody"); }

    static void Sql(string sql, string a, string b)
    {
        using var db = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=minigolf;User ID=minigolf;Password=minigolf");
        db.Open();
        using var cmd = new MySqlCommand(sql, db);
        cmd.Parameters.AddWithValue("@a", a);
        cmd.Parameters.AddWithValue("@b", b);
        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// A friendship is stored as two rows, one per direction; for example Befriend(Ann, Cid) writes
    /// (Ann,Cid) and (Cid,Ann).
    /// </summary>
    static void Befriend(string a, string b) => Sql("INSERT INTO friends VALUES (@a,@b),(@b,@a)", a, b);

    static ClientFriendsController F => ClientFriendsController.singleton;
    /// <summary>
    /// Reads the label of every active child row of a panel, in child order; inactive children are
    /// skipped, so the list is what the panel shows and its order is the sort order the tests
    /// assert.
    /// </summary>
    static List<string> Rows(Transform p) => p.Cast<Transform>().Where(t => t.gameObject.activeSelf)
        .Select(t => t.GetComponentInChildren<Text>().text).ToList();
    static List<string> Friends() => Rows(F.friendsParent);
    static List<string> Requests() => Rows(F.requestParent);
    /// <summary>
    /// First throws when no row matches, so call it only after a wait has shown the row exists.
    /// </summary>
    static FriendElement Row(string n) => F.friendsParent.GetComponentsInChildren<FriendElement>().First(e => e.usernameText.text == n);
    static DialogBoxUi Dialog => Object.FindObjectOfType<DialogBoxUi>();
    /// <summary>
    /// Drives the add-friend dialog as a user would: the button opens an input dialog whose prompt
    /// is checked, then the name is typed and button 1 sends it.
    /// </summary>
    static void AddByName(string name)
    {
        F.addFriendButton.onClick.Invoke();
        Assert.Equal("Enter friend's username:", Dialog.Current.Message);
        Dialog.Input.text = name;
        Dialog.Click(1);
    }
    static void Click(Transform t, string button) => t.Find(button).GetComponent<Button>().onClick.Invoke();

    // Pushes that a driven user receives, as "op:text".
    static List<string> Listen(MsfClient c, params MessageCodeMsf[] ops)
    {
        var got = new List<string>();
        // Registers one handler per op and returns the list they fill. SendFriendRequest and
        // RemoveFriend carry a plain name; any other op is read as a FriendPacket, giving for
        // example "FriendAdded:FriendsAnn,Online". The list grows as pushes arrive, so tests wait
        // on its Count.
        foreach (var op in ops)
            c.Connection.SetHandler((short)op, m => got.Add(op + ":" + (op == MessageCodeMsf.SendFriendRequest || op == MessageCodeMsf.RemoveFriend
                ? m.AsString() : m.Deserialize(new FriendPacket()) is var p ? p.Username + "," + p.Status : "")));
        return got;
    }

    /// <summary>
    /// The reply text is read only on a non-success status, so success gives an empty string and
    /// whole tuples such as (Success, "") can be compared. In these tests Friend1 is the request's
    /// sender and Friend2 its receiver.
    /// </summary>
    static (ResponseStatus, string) Send(MsfClient c, MessageCodeMsf op, string a, string b)
    {
        var (s, r) = Ask(c, (short)op, new FriendsPacket { Friend1 = a, Friend2 = b });
        return (s, s == ResponseStatus.Success ? "" : r.AsString());
    }

    [Fact]
    public void LoginListsFriendsOnlineFirstThenByNameAndTheRequests()
    {
        Master();
        User(Zed); User(Cid);
        // Zed and Cid are online as sockets and Amy has never connected; with Bob's request stored
        // first, the login must load both lists from the database.
        Befriend(Ann, Amy); Befriend(Ann, Cid); Befriend(Ann, Zed);
        Sql("INSERT INTO friend_requests VALUES (@a,@b)", Bob, Ann);
        Client(Ann);
        Assert.True(Until(() => Friends().Count == 3 && Requests().Count == 1));
        // Online friends come first, in name order (Cid before Zed), followed by the offline Amy.
        Assert.Equal(new[] { Cid, Zed, Amy }, Friends());
        Assert.Equal(new[] { Bob }, Requests());
        // The counter reads online/total, here 2/3, and the circle shows only the online count.
        Assert.Equal("Friends (2/3)", F.onlineText.text);
        Assert.Equal("2", F.onlineCircleText.text);
        Assert.Equal("Requests (1)", F.requestsText.text);
        // The request badge's parent is active while one request is pending.
        Assert.True(F.requestsCircleText.transform.parent.gameObject.activeSelf);
        Assert.Equal(F.offlineColor, Row(Amy).onlineImg.color);
        // Amy, who never logged in, gets offlineColor; Zed, logged in with no status change, gets
        // readyColor.
        Assert.Equal(F.readyColor, Row(Zed).onlineImg.color);
    }

    [Fact]
    public void RequestByNameReachesTheReceiverAndShowsTheMastersRefusals()
    {
        Master();
        var bob = User(Bob);
        User(Cid); Befriend(Ann, Cid);
        // Bob's handler is registered before Ann logs in, so the push caused by her add dialog is
        // caught.
        var got = Listen(bob, MessageCodeMsf.SendFriendRequest);
        Client(Ann);
        AddByName(Bob);
        Assert.True(Until(() => got.Count == 1));
        // Each refusal comes back as a dialog with the master's text: a repeated request to Bob, a
        // request to Cid, who is already a friend, and a name with no account.
        foreach (var (name, refusal) in new[] { (Bob, "You already sent friend request or you are already friends!"),
                                                (Cid, "You already sent friend request or you are already friends!"),
                                                ("FriendsNobody", "This user does not exist or has never played this game!") })
        {
            AddByName(name);
            Assert.True(Until(() => Dialog.IsOpen));
            Assert.Equal(refusal, Dialog.Current.Message);
            // Closing the dialog lets the next round's wait on IsOpen see only the new dialog.
            Dialog.Close();
        }
        // Only the first request was pushed; the refused requests never reached Bob.
        Assert.Equal(new[] { "SendFriendRequest:" + Ann }, got);
    }

    [Fact]
    public void RequestFromALobbySeatAndTheSeatButtonFollowsTheFriendship()
    {
        Master(); Client(Ann);
        // Creates a lobby with the window's defaults so that Bob can join it by id.
        ServerListUI.instance.OnCreateGameClick();
        CreateServerUI.singleton.OnCreateClick();
        var room = LobbyPlayerList.singleton;
        Assert.True(Until(() => room.JoinedLobby != null));
        var bob = User(Bob);
        var got = Listen(bob, MessageCodeMsf.SendFriendRequest);
        bob.Lobbies.JoinLobby(room.JoinedLobby.Id, (l, e) => { });
        // Looks the seat up on each call because it appears only after Bob's join reaches the
        // menu; FirstOrDefault and ?. give null until then.
        OnPointerUp Button() => room.playerList.GetComponentsInChildren<LobbyPlayer>().FirstOrDefault(p => p.name == Bob)?.addFriendButton;
        Assert.True(Until(() => Button() != null));
        // Pressing the add button on Bob's seat sends Ann's request to Bob.
        Button().PointerUp();
        Assert.True(Until(() => got.Count == 1));
        Assert.Equal("SendFriendRequest:" + Ann, got[0]);
        // Bob accepts with Ann, the sender, as Friend1 and himself as Friend2.
        Send(bob, MessageCodeMsf.AcceptFriendRequest, Ann, Bob);
        Assert.True(Until(() => Friends().Count == 1));
        // While they are friends the seat button is grey; after the removal it must change away
        // from grey.
        Assert.Equal(Color.gray, Button().GetComponent<SpriteRenderer>().color);
        Click(Row(Bob).buttonsPanel.transform, "RemoveButton");
        Assert.True(Until(() => Friends().Count == 0));
        Assert.NotEqual(Color.gray, Button().GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void AcceptedRequestBecomesAFriendOnBothSides()
    {
        Master();
        var bob = User(Bob);
        var got = Listen(bob, MessageCodeMsf.FriendAdded);
        Client(Ann);
        // Ann's request row must appear from the pushed request alone, without a new login.
        Assert.Equal(ResponseStatus.Success, Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Ann).Item1);
        Assert.True(Until(() => Requests().SequenceEqual(new[] { Bob })), "request row at once");
        Assert.Equal("Requests (1)", F.requestsText.text);
        Click(F.requestParent.GetChild(0), "AcceptButton");
        Assert.True(Until(() => Friends().Count == 1 && Requests().Count == 0));
        // 1/1 because Bob is online and is her only friend.
        Assert.Equal("Friends (1/1)", F.onlineText.text);
        Assert.Equal("Requests (0)", F.requestsText.text);
        Assert.True(Until(() => got.Count == 1));
        // Bob is pushed FriendAdded carrying Ann's name and her status, Online.
        Assert.Equal("FriendAdded:" + Ann + ",Online", got[0]);
    }

    [Fact]
    public void DeclinedRequestGoesAndCanBeSentAgain()
    {
        Master();
        var bob = User(Bob);
        Client(Ann);
        Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Ann);
        Assert.True(Until(() => Requests().Count == 1));
        // Declining removes the row without making the two users friends.
        Click(F.requestParent.GetChild(0), "DeclineButton");
        Assert.True(Until(() => Requests().Count == 0));
        Assert.Equal("Requests (0)", F.requestsText.text);
        Assert.Empty(Friends());
        // The declined request is gone, so the same request is accepted again instead of being
        // refused as a repeat.
        Assert.Equal(ResponseStatus.Success, Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Ann).Item1);
    }

    [Fact]
    public void RemovedFriendGoesOnBothSides()
    {
        Master();
        var bob = User(Bob);
        var got = Listen(bob, MessageCodeMsf.RemoveFriend);
        Befriend(Ann, Bob);
        Client(Ann);
        Assert.True(Until(() => Friends().Count == 1));
        // Clicks the row first, the way a user reaches its buttons panel.
        Row(Bob).OnFriendClick();
        Click(Row(Bob).buttonsPanel.transform, "RemoveButton");
        // Both sides see the removal: Ann's list empties and Bob is pushed RemoveFriend with Ann's
        // name.
        Assert.True(Until(() => Friends().Count == 0 && got.Count == 1));
        Assert.Equal("RemoveFriend:" + Ann, got[0]);
        Assert.Equal("Friends (0/0)", F.onlineText.text);
        // A second removal from Bob's side is answered with Error and the master's text, because
        // the friendship no longer exists.
        Assert.Equal((ResponseStatus.Error, "You are not friends"), Send(bob, MessageCodeMsf.RemoveFriend, Bob, Ann));
    }

    [Fact]
    public void StatusOfAFriendMovesTheRowAndTheCountAndMineReachesFriends()
    {
        Master();
        Befriend(Ann, Zed); Befriend(Ann, Amy);
        var zed = User(Zed);
        var got = Listen(zed, MessageCodeMsf.ChangeUserStatus);
        Client(Ann);
        Assert.True(Until(() => Friends().Count == 2));
        // Zed is logged in and Amy is not, so Zed sorts first.
        Assert.Equal(new[] { Zed, Amy }, Friends());

        Ask(zed, (short)MessageCodeMsf.ChangeUserStatus, new FriendPacket { Username = Zed, Status = FriendStatus.Online }); // the same one
        // Only the InGame change is waited for; the preceding Online request repeats the status
        // Zed already has.
        Ask(zed, (short)MessageCodeMsf.ChangeUserStatus, new FriendPacket { Username = Zed, Status = FriendStatus.InGame });
        Assert.True(Until(() => Row(Zed).status == FriendStatus.InGame));
        // InGame keeps Zed above the offline Amy but does not count as online, so the counter
        // drops to 1/2.
        Assert.Equal(new[] { Zed, Amy }, Friends());
        Assert.Equal(F.inGameColor, Row(Zed).onlineImg.color);
        Assert.Equal("Friends (1/2)", F.onlineText.text);

        // Disconnecting the socket is enough for Ann to see Zed as Offline; both are now offline,
        // so they sort by name, Amy before Zed.
        zed.Connection.Disconnect();
        Assert.True(Until(() => Row(Zed).status == FriendStatus.Offline));
        Assert.Equal(new[] { Amy, Zed }, Friends());
        Assert.Equal("Friends (0/2)", F.onlineText.text);

        // The new socket needs its own handler, and Zed's login restores Online and the order Zed,
        // Amy.
        zed = User(Zed);
        got = Listen(zed, MessageCodeMsf.ChangeUserStatus);
        Assert.True(Until(() => Row(Zed).status == FriendStatus.Online));
        Assert.Equal(new[] { Zed, Amy }, Friends());
        // Ann's own status change is pushed to her online friend Zed.
        MSFClientController.singleton.ChangeStatus(FriendStatus.InGame);
        Assert.True(Until(() => got.Count == 1));
        Assert.Equal("ChangeUserStatus:" + Ann + ",InGame", got[0]);
        List<FriendPacket> list = null;
        // Zed's GetFriends answer, decoded from bytes, also reports Ann as InGame.
        zed.Connection.SendMessage(MessageHelper.Create((short)MessageCodeMsf.GetFriends, Zed), (st, r) => list = new List<FriendPacket>().FromBytes(r.AsBytes()));
        Assert.True(Until(() => list != null));
        Assert.Equal(FriendStatus.InGame, list.Single(f => f.Username == Ann).Status);
    }

    [Fact]
    public void MasterRefusesRequestsOverTheLimitsAndBetweenFriends()
    {
        Master();
        var fm = Object.FindObjectOfType<FriendsModule>();
        // With one request and one friend allowed, each refusal can be reached with four users.
        fm.maxRequests = 1; fm.maxFriends = 1;
        var bob = User(Bob); var cid = User(Cid); var zed = User(Zed); var amy = User(Amy);
        var ok = (ResponseStatus.Success, "");
        // Bob now has his one sent request, so his next request is refused; Cid has his one
        // received request, so Zed's request to him is refused.
        Assert.Equal(ok, Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Cid));
        Assert.Equal((ResponseStatus.Failed, "You can't send friend request, because you reached maximum sent friend requests"),
            Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Zed));
        Assert.Equal((ResponseStatus.Failed, "User can't receive request, because he reached maximum received friend requests"),
            Send(zed, MessageCodeMsf.SendFriendRequest, Zed, Cid));
        // A request already exists between Bob and Cid, so the reverse request is refused as a
        // repeat.
        Assert.Equal((ResponseStatus.Failed, "You already sent friend request or you are already friends!"),
            Send(cid, MessageCodeMsf.SendFriendRequest, Cid, Bob));
        Assert.Equal(ok, Send(cid, MessageCodeMsf.SendFriendRequest, Cid, Amy));
        Assert.Equal(ok, Send(zed, MessageCodeMsf.SendFriendRequest, Zed, Bob));
        // Cid accepts Bob's request, which puts both of them at the one-friend limit.
        Assert.Equal(ok, Send(cid, MessageCodeMsf.AcceptFriendRequest, Bob, Cid));
        // Bob is at the friend limit, so his new request and his acceptance of Zed's request are
        // refused.
        Assert.Equal((ResponseStatus.Failed, "You can't send friend request, because you reached maximum added friends"),
            Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Zed));
        Assert.Equal((ResponseStatus.Failed, "You can't accept friend request, because you reached maximum added friends"),
            Send(bob, MessageCodeMsf.AcceptFriendRequest, Zed, Bob));
        // Amy has no friends, but Cid, the request's sender, is at the limit, so her acceptance is
        // refused with the other user's message.
        Assert.Equal((ResponseStatus.Failed, "You can't accept friend request, because user reached maximum added friends"),
            Send(amy, MessageCodeMsf.AcceptFriendRequest, Cid, Amy));
    }

    [Fact]
    public void AcceptOrDeclineWithoutARequestAndARequestToMyselfAreRefused()
    {
        Master();
        var bob = User(Bob); User(Cid);
        // Bob holds no request from Cid; the master's texts for accept, decline and a request to
        // himself are asserted as they stand.
        Assert.Equal((ResponseStatus.Failed, "You are already friends!"), Send(bob, MessageCodeMsf.AcceptFriendRequest, Cid, Bob));
        Assert.Equal((ResponseStatus.Failed, "Friend reques does not exist!"), Send(bob, MessageCodeMsf.DeclineFriendRequest, Cid, Bob));
        Assert.Equal((ResponseStatus.Failed, "You already sent friend request or you are already friends!"),
            Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Bob));
    }

    [Fact]
    public void RequestsNamingAnotherUserAreRefused()
    {
        Master();
        // Cid and Zed are friends and Amy has a request pending to Cid, so the refused calls name
        // real rows that do not belong to Bob.
        Befriend(Cid, Zed);
        Sql("INSERT INTO friend_requests VALUES (@a,@b)", Amy, Cid);
        var bob = User(Bob); var cid = User(Cid); var zed = User(Zed);
        // Every call below names a user other than the socket's logged-in account.
        var no = (ResponseStatus.Unauthorized, "You can only do this for your own account");
        Assert.Equal(no, Send(bob, MessageCodeMsf.RemoveFriend, Cid, Zed));
        Assert.Equal(no, Send(bob, MessageCodeMsf.DeclineFriendRequest, Amy, Cid));
        var (s, r) = Ask(bob, (short)MessageCodeMsf.ChangeUserStatus, new FriendPacket { Username = Cid, Status = FriendStatus.Offline });
        Assert.Equal(no, (s, r.AsString()));
        (s, r) = Ask(bob, (short)MessageCodeMsf.ChallengeAccept, new ChallengePacket { UserFrom = Cid, UserTo = Zed });
        Assert.Equal(no, (s, r.AsString()));
        List<FriendPacket> list = null;
        ResponseStatus other = ResponseStatus.Default;
        // Bob asking for Zed's list is refused, while Zed's own request succeeds and still shows
        // Cid Online, so Bob's status change for Cid had no effect.
        bob.Connection.SendMessage(MessageHelper.Create((short)MessageCodeMsf.GetFriends, Zed), (st, _) => other = st);
        zed.Connection.SendMessage(MessageHelper.Create((short)MessageCodeMsf.GetFriends, Zed), (st, res) => list = new List<FriendPacket>().FromBytes(res.AsBytes()));
        Assert.True(Until(() => list != null && other == ResponseStatus.Unauthorized));
        Assert.Equal(FriendStatus.Online, list.Single(f => f.Username == Cid).Status);
        // Cid's own decline succeeds, showing that Bob's refused decline left the request in
        // place.
        Assert.Equal(ResponseStatus.Success, Send(cid, MessageCodeMsf.DeclineFriendRequest, Amy, Cid).Item1);
    }

    [Fact]
    public void AFailingDatabaseGivesErrorAnswers()
    {
        Master();
        var bob = User(Bob);
        // Replaces the module's private Database field with an accessor that points at port 1, so
        // the queries that follow fail.
        typeof(FriendsModule).GetField("Database", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(Object.FindObjectOfType<FriendsModule>(), new FriendsDbMySQL("Server=127.0.0.1;Port=1;User ID=x;Password=x"));
        // Each failure is answered as Error with text specific to the operation, and the accessor
        // logs the failure with its prefix.
        Assert.Equal((ResponseStatus.Error, "Something went wrong, try again later"), Send(bob, MessageCodeMsf.SendFriendRequest, Bob, Cid));
        Assert.Equal((ResponseStatus.Error, "Something went wrong, can't remove friend"), Send(bob, MessageCodeMsf.RemoveFriend, Bob, Cid));
        Assert.True(Logged("FriendsDbMySQL: "));
    }
}
