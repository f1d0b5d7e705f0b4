using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's UNET manager, kept across scenes: starts training as a host and leaves games back to the menu.
/// </summary>
public class UnetNetworkManager : NetworkManager
{
    public static UnetNetworkManager sSingleton;

    public bool isServer => NetworkServer.active;

    void Awake()
    {
        if (sSingleton != null)
        {
            Destroy(gameObject);
            return;
        }
        sSingleton = this;
        DontDestroyOnLoad(gameObject);
    }

    // The training panel's play button: MapManager's map, start hole and hole count, played as host.
    public void StartTraining()
    {
        var mapa = MapManager.singleton;
        var round = new GameObject("RoundManager").AddComponent<RoundManager>();
        round.matchType = MatchType.Training;
        round.level = mapa.currentlySelectedMap;
        round.startHole = mapa.startHole;
        round.pocetJamiek = mapa.pocetJamiek;
        round.StartRound();
    }

    // Training's leave: host stopped, back to "NewMenu" through MSFClientController's game end.
    public void OnDisconnectHostClick()
    {
        Odist();
    }

    public void OnDisconnectClientClick()
    {
        Odist();
    }

    // The game server went away during a game.
    public void DisconnectedFromGameServer()
    {
        Odist();
    }

    void Odist()
    {
        DoMenu();
        // the players, the in-game GUI and the round go
        StopHost();
        var gui = ButtonManagerScript.singleton;
        if (gui != null && gui.CompareTag("GUI")) Destroy(gui.gameObject);
        if (RoundManager.singleton != null) Destroy(RoundManager.singleton.gameObject);
    }

    void DoMenu()
    {
        var msf = MSFClientController.singleton;
        if (msf == null) return;
        if (Msf.Client.Auth.IsLoggedIn)
        {
            msf.GoToStateGameEnded(); // reads RoundManager's match type, so before it goes
            return;
        }
        // offline: no status to send, the state stays Offline
        ReklamySkript.instance.ZobrazInterstitial();
        SceneManager.LoadScene("NewMenu");
    }
}
