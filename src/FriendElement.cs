/*
 * Shows one friend row in the friends list: name, a status dot coloured from
 * ClientFriendsController, and a collapsible panel with challenge, invite and remove actions. The
 * remove and invite actions send messages through the Msf client connection and report failures in
 * a dialog box. Challenge, and removal after a successful response, go back to
 * ClientFriendsController.singleton. Each status change calls FindPosition before the new status
 * is stored, which moves this row among its siblings so the list stays sorted by status, then by
 * username.
 */
using Barebones.Logging;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class FriendElement : MonoBehaviour
{
    public Text usernameText;
    /// <summary>
    /// Serialized, so the first SetStatus call compares against whatever value this field already
    /// holds.
    /// </summary>
    public FriendStatus status;

    public GameObject buttonsPanel;
    public Button challengeButton;
    public Button inviteButton;
    public Image onlineImg;

    string username;
    /// <summary>
    /// Starts true, so the first click activates buttonsPanel; the panel's starting active state is
    /// not set here.
    /// </summary>
    bool isCollapsed = true;
    
    public void Initialize (string username, FriendStatus status)
    {
        usernameText.text = username;
        this.username = username;
        SetStatus(status);
    }

    public void OnFriendClick ()
    {
        isCollapsed = !isCollapsed;
        buttonsPanel.SetActive(!isCollapsed);
    }

    public void OnChallengeClick()
    {
        // The sender is the logged-in account, so this needs Msf.Client.Auth.AccountInfo to be
        // set.
        ChallengePacket challenge = new ChallengePacket { UserFrom = Msf.Client.Auth.AccountInfo.Username, UserTo = username };
        ClientFriendsController.singleton.ShowChallengePanel(challenge);
    }

    public void OnRemoveClick ()
    {
        FriendsPacket packet = new FriendsPacket { Friend1 = Msf.Client.Auth.AccountInfo.Username, Friend2 = username };
        IMessage message = Msf.Create.Message((short)MsfOpCodes.RemoveFriend, packet);
        // The callback runs when the server answers; only a Success status removes the row
        // locally.
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Something went wrong. Can't remove friend, try again later"));
                Debug.LogError(GetType() + " | Problem with sending remove friend request - " + response.AsString());
            }
            else
                ClientFriendsController.singleton.RemoveFriend(username);
        });
    }

    public void OnInviteClick()
    {
        // An invite needs a current lobby; a lobby that was joined and then left counts the same
        // as none.
        if (Msf.Client.Lobbies.LastJoinedLobby == null || Msf.Client.Lobbies.LastJoinedLobby.HasLeft)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("You are not in lobby, join or create one, then invite your friend"));
            return;
        }

        LobbyInvitePacket lobbyInvite = new LobbyInvitePacket { UserFrom = Msf.Client.Auth.AccountInfo.Username, UserTo = username, LobbyID = Msf.Client.Lobbies.LastJoinedLobby.Id, LobbyName = Msf.Client.Lobbies.LastJoinedLobby.LobbyName };

        IMessage message = Msf.Create.Message((short)MsfOpCodes.LobbyInvite, lobbyInvite);
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                // The server's response text is shown to the user as the error message.
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Debug.LogError(GetType() + " | Problem with sending invite request - " + response.AsString());
            }
        });
    }

    public void SetStatus (FriendStatus status)
    {
        // Runs first because FindPosition reads this.status as the previous value.
        FindPosition(this.status, status);

        this.status = status;
        // Challenge and invite are offered only to Online friends; InGame and Offline rows hide
        // both buttons.
        challengeButton.gameObject.SetActive(status == FriendStatus.Online);
        inviteButton.gameObject.SetActive(status == FriendStatus.Online);

        switch (status)
        {
            case FriendStatus.Online:
                onlineImg.color = ClientFriendsController.singleton.readyColor;
                break;
            case FriendStatus.InGame:
                onlineImg.color = ClientFriendsController.singleton.inGameColor;
                break;
            case FriendStatus.Offline:
                onlineImg.color = ClientFriendsController.singleton.offlineColor;
                break;
            default:
                Debug.LogError(GetType() + " | Unknown status");
                break;
        }
    }

    /// <summary>
    /// Siblings are kept with higher FriendStatus values first, then usernames in ascending
    /// string.CompareTo order. Example for a drop: statuses [2,2,1,0], this row at index 0 moving
    /// to 1, sibling 2 named "a" and this row "b": the scan starts at 1, passes index 1 (status 2
    /// &gt; 1), passes index 2 ("a" sorts first), stops at 3 (status 0), and index-- gives 2, so
    /// the row lands after "a" and before the status-0 row.
    /// </summary>
    private void FindPosition (FriendStatus previousStatus, FriendStatus actualStatus)
    {
        int index;

        // A lower new value moves the row toward the end, so the search scans siblings after it.
        if (actualStatus - previousStatus < 0)
        {
            index = transform.GetSiblingIndex();
            Transform parent = transform.parent;

            // Starts after this row, except when it is the last child.
            index = (index + 1) != parent.childCount ? index + 1 : index;
            for (; index < parent.childCount && parent.GetChild(index).GetComponent<FriendElement>().status > actualStatus; index++) ;
            for (; index < parent.childCount && parent.GetChild(index).GetComponent<FriendElement>().status == actualStatus && parent.GetChild(index).GetComponent<FriendElement>().username.CompareTo(username) < 0; index++) ;
            // Steps back one because SetSiblingIndex removes this row from its old earlier
            // position, so every later sibling shifts down by one.
            index--;
        }
        else if (actualStatus - previousStatus == 0)
        {
            index = transform.GetSiblingIndex();
            Transform parent = transform.parent;

            index--;
            for (; index >= 0 && parent.GetChild(index).GetComponent<FriendElement>().status == actualStatus && parent.GetChild(index).GetComponent<FriendElement>().username.CompareTo(username) > 0; index--) ;
            index++;
        }
        else
        {
            index = transform.GetSiblingIndex();
            Transform parent = transform.parent;

            index = (index != 0) ? index - 1 : index;
            for (; index >= 0 && parent.GetChild(index).GetComponent<FriendElement>().status < actualStatus; index--) ;
            for (; index >= 0 && parent.GetChild(index).GetComponent<FriendElement>().status == actualStatus && parent.GetChild(index).GetComponent<FriendElement>().username.CompareTo(username) > 0; index--) ;
            // The scan stops on the first sibling that must stay ahead, so the row goes just after
            // it, or to index 0 if none does.
            index++;
        }

        transform.SetSiblingIndex(index);

    }

}
