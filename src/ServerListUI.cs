/*
 * Drives the game browser. RequestRooms checks the master connection, shows a loading marker and
 * asks the matchmaker for games. When they arrive, it replaces the list with one ServerListItemUI
 * per game and shows the "no servers" text if none came back. Both refresh handlers call
 * RequestRooms. The create button opens the creation window through LobbyPanelManager, falling
 * back to MSFClientController's window when none is assigned.
 */
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;

public class ServerListUI : MonoBehaviour
{
    public GameObject ItemPrefab;
    public GameObject NoServersText;
    public GameObject loading;
    public RectTransform serverList;
    public RectTransform createWindow;
    /// <summary>
    /// Set in Start, so the last instance to start is the one kept.
    /// </summary>
    public static ServerListUI instance;

    /// <summary>
    /// Refreshes only when this object is active.
    /// </summary>
    protected void OnConnectedToMaster()
    {
        if (gameObject.activeSelf)
            RequestRooms();
    }

    // Use this for initialization
    public void Start()
    {
        instance = this;
        if (createWindow == null)
        {
            createWindow = MSFClientController.singleton.createWindow;
        }
    }
    
    public void ZapnutieRefresh ()
    {
        RequestRooms();
    }


    public void OnRefreshClick()
    {
        RequestRooms();
    }
    
    
    /// <summary>
    /// A null packet means failure and shows the error in a dialog; a packet that is not null does
    /// nothing here.
    /// </summary>
    protected virtual void OnPassReceived(RoomAccessPacket packet, string errorMessage)
    {
        if (packet == null)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateError(errorMessage));
            
            Logs.Error(errorMessage);
            return;
        }
    }

    protected virtual void RequestRooms()
    {
        // Without a connection it shows an error dialog and sends no request.
        if (!Msf.Client.Connection.IsConnected)
        {
            Logs.Error("Tried to request rooms, but no Msf.Client.Connection was set");
            
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
                DialogBoxData.CreateError("No connection!"));

            return;
        }

        NoServersText.SetActive(false);

        loading.SetActive(true);

        Msf.Client.Matchmaker.FindGames(games =>
        {
            loading.SetActive(false);
            // Old rows are destroyed at the end of the frame, after the new rows are added in this
            // callback.
            ClearServerList();

            // An empty result shows the "no servers" text.
            NoServersText.SetActive(games.Count == 0);

            foreach (var game in games)
            {
                CreateServerInstance(game);
            }
        });
    }

    private void CreateServerInstance(GameInfoPacket info)
    {
        Debug.Log("Server: [" + info.Address + "]" + "  name:\"" + info.Name + "\"" + "  id:" +
                  info.Id + " isPasswordProtected:" + info.IsPasswordProtected + " maxPlayers:" + info.MaxPlayers);

        var serverInstance = Instantiate(ItemPrefab);

        serverInstance.GetComponent<ServerListItemUI>().Setup(info);
        // worldPositionStays false keeps the prefab's local layout inside the list.
        serverInstance.transform.SetParent(serverList, false);
    }

    private void ClearServerList()
    {
        foreach (RectTransform serverChild in serverList)
        {
            Destroy(serverChild.gameObject);
        }
    }

    public void OnCreateGameClick()
    {
        // Falls back to the controller's window, as Start does.
        if (createWindow == null)
        {
            Logs.Warn("CreateRoomWindow was not set");
            createWindow = MSFClientController.singleton.createWindow;
        }

        LobbyPanelManager.singleton.ShowWindow (createWindow);
    }

    private void OnDestroy()
    {
        Msf.Client.Connection.Connected -= OnConnectedToMaster;
    }
}
