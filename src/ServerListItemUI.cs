/*
 * Shows one game from the matchmaker in the server list. Setup copies a GameInfoPacket into the
 * name, player count, lock icon, random icon tint and map preview. It also wires the join button
 * to MSFClientController.JoinLobby with the game's id and password flag.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class ServerListItemUI : MonoBehaviour
{
    public GameObject LockImage;
    public Image MapImg;
    public Image RandomImg;
    public Text Name;
    public Text Players;
    public Button JoinButton;
    public Sprite UnknownMapSprite;

    public GameInfoPacket RawData { get; protected set; }
    public int GameId { get; private set; }

    public bool IsSelected { get; private set; }

    public bool IsLobby { get; private set; }

    /// <summary>
    /// Reads from RawData, so it is only valid after Setup.
    /// </summary>
    public bool IsPasswordProtected
    {
        get
        {
            return RawData.IsPasswordProtected;
        }
    }

    public void Setup(GameInfoPacket data)
    {
        RawData = data;

        IsLobby = data.Type == GameInfoType.Lobby;

        Name.text = data.Name;
        
        GameId = data.Id;
        
        LockImage.SetActive(data.IsPasswordProtected);

        // Each Setup call adds another listener, so the item should be set up once.
        JoinButton.onClick.AddListener(delegate { JoinLobby(data.Id, data.IsPasswordProtected); });

        // Example: 3 online with MaxPlayers 6 shows "3/6"; with MaxPlayers 0 or less it shows just
        // "3".
        if (data.MaxPlayers > 0)
        {
            Players.text = string.Format("{0}/{1}", data.OnlinePlayers, data.MaxPlayers);
        }
        else
        {
            Players.text = data.OnlinePlayers.ToString();
        }

        if (data.Properties.ContainsKey (CustomSpawner.IS_RANDOM))
        {
            bool isRandom = bool.Parse (data.Properties[CustomSpawner.IS_RANDOM]);
            // Uses the same tint as the lobby view: full alpha when random is on,
            // LobbyPlayerList.disabledAlpha when off.
            RandomImg.color = isRandom ? new Color32 (255, 255, 255, 255) : new Color32 (255, 255, 255, LobbyPlayerList.disabledAlpha);
        }
        
        if (data.Properties.ContainsKey (CustomSpawner.LEVEL))
        {
            // The level is a child index of MapManager.mapParent; MapImg is optional and is
            // skipped when not assigned.
            int level = int.Parse (data.Properties[CustomSpawner.LEVEL]);
            var map = MapManager.singleton.mapParent.GetChild (level).GetComponent<Image>();

            if (MapImg != null)
            {
                MapImg.sprite = map.sprite;
            }
        }
    }

    private void JoinLobby (int gameID, bool passwordNeeded)
    {
        MSFClientController.singleton.JoinLobby (gameID, passwordNeeded);
    }
    

}
