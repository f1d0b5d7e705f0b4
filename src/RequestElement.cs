using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the friend requests: the requester's name with accept and decline buttons
/// (OnAcceptClick, OnDeclineClick). Friend1 is the requester, Friend2 this player.
/// </summary>
public class RequestElement : MonoBehaviour
{
    public Text usernameText;

    private string username;

    public void Initialize(string name)
    {
        username = name;
        usernameText.text = name;
    }

    // On success the master's FriendAdded push adds the friend row and removes this one.
    public void OnAcceptClick()
    {
        Posli(MessageCodeMsf.AcceptFriendRequest, false);
    }

    public void OnDeclineClick()
    {
        Posli(MessageCodeMsf.DeclineFriendRequest, true);
    }

    private void Posli(MessageCodeMsf opCode, bool odstranRiadok)
    {
        var packet = new FriendsPacket { Friend1 = username, Friend2 = Msf.Client.Auth.AccountInfo.Username };
        Msf.Client.Connection.SendMessage(Msf.Create.Message((short)opCode, packet), (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Debug.LogError(GetType() + " | " + response.AsString());
                return;
            }
            if (odstranRiadok) ClientFriendsController.singleton.RemoveRequest(username);
        });
    }
}
