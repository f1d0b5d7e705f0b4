/*
 * Keeps the client's friend list and pending friend requests in step with the master server and
 * shows them in the lobby UI. When login succeeds, OnLoggedIn registers handlers for friend,
 * lobby-invite and challenge messages. It then asks for the full friend and request lists, and
 * each response rebuilds its list from scratch. After that, server pushes add, remove or update
 * single entries through AddFriend, RemoveFriend, AddRequest and RemoveRequest, which keep the
 * dictionaries, the spawned UI elements and the counters in step. Challenge and invite messages
 * are only passed on to the popup, challenge and waiting panels.
 */
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class ClientFriendsController : MonoBehaviour {
    // Singleton
    public static ClientFriendsController singleton;

    public Transform friendsParent;
    public GameObject friendElementPrefab;
    public Transform requestParent;
    public GameObject requestElementPrefab;
    public Transform lobbyPanel;
    public PopupPanelManager popupPanel;
    public ChallengePanel challengePanel;
    public WaitingPanel waitingPanel;
    public Color inGameColor;


    [Header("References")]
    public Text usernameText;
    public Text onlineText;
    public Text requestsText;
    public Text requestsCircleText;
    public Text onlineCircleText;
    public Text statusText;
    public Button addFriendButton;
    // Private

    private Dictionary<string, FriendElement> friends;
    private Dictionary<string, RequestElement> requests;
    /// <summary>
    /// Number of entries in friends whose status is not Offline, adjusted on add, remove and status
    /// change.
    /// </summary>
    private int onlineCount;
    /// <summary>
    /// Kept equal to requests.Count because every insert and remove also changes this value.
    /// </summary>
    private int requestsCount;

    [Header("Status colors")]
    public Color readyColor = new Color32(0, 201, 26, 255);
    public Color offlineColor = new Color32(191, 0, 0, 255);

    /// <summary>
    /// Both dictionaries are created here, so nothing that touches them may run before Awake.
    /// </summary>
    private void Awake() {
        if (singleton != null) {
            Debug.LogWarning(GetType() + " | Singleton uz existuje, nicim");
            Destroy(gameObject);
            return;
        }

        singleton = this;

        // Execute this function when user is connected to server and is
        // logged in
        Msf.Client.Auth.LoggedIn += OnLoggedIn;
        friends = new Dictionary<string, FriendElement>();
        requests = new Dictionary<string, RequestElement>();
    }

    /// <summary>
    /// Only Offline and Online update the label and the add-friend button; any other status leaves
    /// them unchanged.
    /// </summary>
    public void ChangeMyStatus(FriendStatus status) {
        if (status == FriendStatus.Offline) {
            statusText.text = "Offline";
            statusText.color = offlineColor;
            addFriendButton.interactable = false;
            return;
        }

        if (status == FriendStatus.Online) {
            statusText.text = "Online";
            statusText.color = readyColor;
            addFriendButton.interactable = true;
        }
    }

    public void ShowChallengePanel(ChallengePacket packet) {
        challengePanel.Show(packet);
    }

    private void OnLoggedIn() {
        var username = ReklamySkript.uzivatelskeMeno;
        // The push handlers are registered before the two list requests are sent.
        Msf.Connection.SetHandler((short) MsgOperationCode.FriendChangePacket, OnFriendStatusChanged);
        Msf.Connection.SetHandler((short) MsgOperationCode.FriendAddPacket, OnAddFriend);
        Msf.Connection.SetHandler((short) MsgOperationCode.FriendRemovePacket, OnRemoveFriend);
        Msf.Connection.SetHandler((short) MsgOperationCode.LobbyInviteNotification, OnLobbyInvite);
        Msf.Connection.SetHandler((short) MsgOperationCode.FriendRequestPacket, OnFriendRequest);
        Msf.Connection.SetHandler((short) MsgOperationCode.ChallengeNotification, OnChallengeReceived);
        Msf.Connection.SetHandler((short) MsgOperationCode.ChallengeAcceptedNotification, OnChallengeAccepted);
        Msf.Connection.SetHandler((short) MsgOperationCode.ChallengeDeclinedNotification, OnChallengeDeclined);
        Msf.Connection.SetHandler((short) MsgOperationCode.ChallengeCanceledNotification, OnChallengeCanceled);

        var m = Msf.Create.Message((short) MsgOperationCode.FriendListPacket, username);
        Msf.Client.Connection.SendMessage(m, (status, response) => {
            if (status != ResponseStatus.Success) {
                Debug.LogError(GetType() + " | Response from server was not success");
                return;
            }

            // The reply is read as a list of FriendPacket entries, each holding a username and a
            // status.
            var list = new List<FriendPacket>().FromBytes(response.AsBytes());

            InitializeFriendList(list, username);
        });


        m = Msf.Create.Message((short) MsgOperationCode.FriendRequestListPacket, username);
        Msf.Client.Connection.SendMessage(m, (status, response) => {
            if (status != ResponseStatus.Success) {
                Debug.LogError(GetType() + " | Response from server was not success");
                return;
            }

            // The request list holds only the names of the users who sent the requests.
            var list = new List<string>().FromBytes(response.AsBytes());

            InitializeRequestsList(list, username);
        });
    }

    private void OnChallengeCanceled(IIncommingMessage message) {
        var packet = message.Deserialize(new ChallengePacket());
        popupPanel.RemoveChallenge(packet);
    }

    private void OnChallengeReceived(IIncommingMessage message) {
        var packet = message.Deserialize(new ChallengePacket());
        popupPanel.ShowChallenge(packet);
    }

    private void OnChallengeAccepted(IIncommingMessage message) {
        var challenged = message.AsString();
        waitingPanel.AcceptedShow(challenged);
    }

    private void OnChallengeDeclined(IIncommingMessage message) {
        var challenged = message.AsString();
        waitingPanel.DeclineShow(challenged);
    }

    private void OnLobbyInvite(IIncommingMessage message) {
        var packet = message.Deserialize(new LobbyInvitePacket());
        popupPanel.ShowLobbyInvite(packet);
    }

    private void OnFriendRequest(IIncommingMessage message) {
        var friend = message.AsString();
        AddRequest(friend);
    }

    private void OnRemoveFriend(IIncommingMessage message) {
        var friend = message.AsString();
        // RemoveFriend indexes the dictionary directly and would throw on an unknown name, so
        // unknown names are skipped here.
        if (friends.ContainsKey(friend)) RemoveFriend(friend);
    }

    private void OnAddFriend(IIncommingMessage message) {
        var friend = message.Deserialize(new FriendPacket());
        // When a pending request becomes a friendship, the request entry is dropped first so the
        // same name never shows in both lists.
        if (requests.ContainsKey(friend.Username)) RemoveRequest(friend.Username);
        AddFriend(friend);
    }

    public bool IsMyFriend(string username) {
        return friends.ContainsKey(username);
    }

    private void InitializeRequestsList(List<string> list, string username) {
        ClearRequestsList();

        // AddRequest ignores repeated names, so a list that holds a name twice still gives one
        // element for it.
        foreach (var request in list) AddRequest(request);

        SetRequestsText();
    }

    private void AddRequest(string name) {
        if (requests.ContainsKey(name)) return;


        var go = Instantiate(requestElementPrefab, requestParent, false);
        var request = go.GetComponent<RequestElement>();
        request.Initialize(name);

        requestsCount += 1;
        requests.Add(name, request);
        SetRequestsText();
        go = null;
    }

    public void RemoveRequest(string name) {
        // The name must already be in requests, because the indexer throws on a missing key.
        Destroy(requests[name].gameObject);
        requests.Remove(name);
        requestsCount -= 1;
        SetRequestsText();
    }

    private void SetRequestsText() {
        requestsText.text = "Requests (" + requestsCount + ")";
        requestsCircleText.text = requestsCount.ToString();
        // At zero requests the container and the badge are hidden; for example, removing the last
        // request takes the count from 1 to 0 and hides both.
        requestParent.gameObject.SetActive(requestsCount > 0);
        requestsCircleText.transform.parent.gameObject.SetActive(requestsCount > 0);
    }

    private void ClearRequestsList() {
        requests.Clear();
        requestsCount = 0;
        // Every child under requestParent is destroyed, including any object the dictionary does
        // not track.
        foreach (Transform child in requestParent) Destroy(child.gameObject);
    }

    private void InitializeFriendList(List<FriendPacket> list, string username) {
        usernameText.text = username;

        ClearFriendList();

        foreach (var friend in list) AddFriend(friend);

        SetOnlineText();
    }

    private void AddFriend(FriendPacket friend) {
        if (friends.ContainsKey(friend.Username)) return;


        var go = Instantiate(friendElementPrefab, friendsParent, false);
        var friend_element = go.GetComponent<FriendElement>();
        friend_element.Initialize(friend.Username, friend.Status);

        // Any status other than Offline counts as online, so a friend who is in a game also raises
        // the online count.
        if (friend.Status != FriendStatus.Offline) onlineCount += 1;

        // When this user is already in the joined lobby, their lobby seat's add-friend button is
        // disabled. Each member's model sits in a seat under the panel, named exactly after the
        // username.
        if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft) {
            var lobby = Msf.Client.Lobbies.LastJoinedLobby;
            if (lobby.Members.ContainsKey(friend.Username)) {
                // If the inspector left lobbyPanel unassigned, it is found by object name on first
                // use and cached.
                if (lobbyPanel == null) lobbyPanel = GameObject.Find("Podstavce").transform;
                LobbySeat(friend.Username).addFriendButton.SetInteractable(false);
            }
        }

        friends.Add(friend.Username, friend_element);
        SetOnlineText();
        go = null;
    }

    public void RemoveFriend(string name) {
        Destroy(friends[name].gameObject);
        // The status is read after Destroy, which works because Unity defers the destruction to
        // the end of the frame and the component is still readable.
        if (friends[name].status != FriendStatus.Offline) onlineCount -= 1;

        friends.Remove(name);

        if (Msf.Client.Lobbies.LastJoinedLobby != null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft) {
            var lobby = Msf.Client.Lobbies.LastJoinedLobby;
            if (lobby.Members.ContainsKey(name)) {
                if (lobbyPanel == null) lobbyPanel = GameObject.Find("Podstavce").transform;
                // The lobby seat's add-friend button is enabled again, since this member is no
                // longer a friend.
                LobbySeat(name).addFriendButton.SetInteractable(true);
            }
        }

        SetOnlineText();
    }

    private LobbyPlayer LobbySeat(string username) {
        // Each direct child of lobbyPanel is searched for a child named exactly after the
        // username; null comes back when no seat has one.
        foreach (Transform seat in lobbyPanel) if (seat.Find(username) != null) return seat.Find(username).GetComponent<LobbyPlayer>();
        return null;
    }

    private void SetOnlineText() {
        // For example, 3 friends with 1 online gives "Friends (1/3)".
        onlineText.text = "Friends (" + onlineCount + "/" + friends.Count + ")";
        onlineCircleText.text = onlineCount.ToString();
    }

    private void ClearFriendList() {
        friends.Clear();
        onlineCount = 0;
        foreach (Transform child in friendsParent) Destroy(child.gameObject);
    }

    private void OnFriendStatusChanged(IIncommingMessage message) {
        var packet = message.Deserialize(new FriendPacket());

        // A status update for a name missing from the dictionary is logged and ignored.
        if (!friends.ContainsKey(packet.Username)) {
            Debug.LogError("Friend '" + packet.Username + "' is not my friend? Dictionary does not contain it, why i received this packet?");
            return;
        }

        // The counter moves only when a status crosses into or out of Offline; going from Online
        // to another non-offline status leaves it unchanged.
        if (friends[packet.Username].status == FriendStatus.Offline && packet.Status != FriendStatus.Offline)
            onlineCount += 1;
        else if (friends[packet.Username].status != FriendStatus.Offline && packet.Status == FriendStatus.Offline)
            onlineCount -= 1;

        // The element keeps the new status, so the next change is compared against this value.
        friends[packet.Username].SetStatus(packet.Status);

        SetOnlineText();
    }

    /// <summary>
    /// Opens a text-input dialog, and the entered text is passed to FindAndAddPlayer.
    /// </summary>
    public void OnAddPlayerUsernameClick() {
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
            DialogBoxData.CreateTextInput("Enter friend's username:", FindAndAddPlayer, "ADD"));
    }

    private void FindAndAddPlayer(string username) {
        // The sender's account name goes in Friend1 and the typed name in Friend2. Here the sender
        // comes from AccountInfo, not from ReklamySkript.uzivatelskeMeno.
        var fpacket = new FriendsPacket {
            Friend1 = Msf.Client.Auth.AccountInfo.Username,
            Friend2 = username
        };

        var m = Msf.Create.Message((short) MsgOperationCode.FriendRequestPacket, fpacket);
        // A successful reply changes nothing locally; the new entry appears only if the server
        // later sends a friend or request message.
        Msf.Client.Connection.SendMessage(m, (status, response) => {
            if (status != ResponseStatus.Success) {
                // On failure the server's reply text is shown in an error dialog and also logged.
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Debug.LogError(GetType() + " | Response from server was not success " + response.AsString());
                return;
            }
        });
    }
}
