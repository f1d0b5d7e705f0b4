/*
 * Builds a lobby request from the name field and the map selection, shows a loading indicator, and
 * asks the master server to create and join a "Classic" lobby. On success it hides the create
 * window, moves the 3D menu camera to the lobby view and makes the lobby player list the lobby's
 * listener. Awake makes the first instance the static singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CreateServerUI : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it pointing at that first one.
    /// </summary>
    public static CreateServerUI singleton = null;
    public InputField Name;

    private void Awake()
    {
        if (singleton == null)
        {
            singleton = this;
        }
        else
        {
            // The extra instance is not destroyed or disabled; it only logs.
            Debug.LogError("Singleton existuje");
        }
    }

    public virtual void OnCreateClick()
    {
        string nameToShow;
        // A null or empty name falls back to LobbyFactories.DefaultName.
        if (string.IsNullOrEmpty(Name.text))
        {
            nameToShow = LobbyFactories.DefaultName;
        }
        else
        {
            nameToShow = Name.text;
        }

        // SceneName joins the map and start hole, e.g. map 3 with start hole 1 gives
        // "Level3_Hole1"; the other values are the same settings as strings under the
        // CustomSpawner keys.
        Dictionary<string, string> createLobbyCustomData = new Dictionary<string, string>()
        {
            { Barebones.MasterServer.MsfDictKeys.LobbyName,nameToShow},
            { Barebones.MasterServer.MsfDictKeys.SceneName,"Level"+ MapManager.singleton.currentlySelectedMap + "_Hole" + MapManager.singleton.startHole },
            { CustomSpawner.LEVEL, MapManager.singleton.currentlySelectedMap.ToString() },
            { CustomSpawner.POCET_JAMIEK, MapManager.singleton.pocetJamiek.ToString() },
            { CustomSpawner.STARTHOLE, MapManager.singleton.startHole.ToString() },
            { CustomSpawner.IS_RANDOM, RandomToggle.random.ToString() },
            { CustomSpawner.TYPE, "Classic" }
        };

        var loadingPromise = Barebones.MasterServer.Msf.Events.FireWithPromise(
            Barebones.MasterServer.Msf.EventNames.ShowLoading,
            "Sending request");

        var factory = "Classic";

        Barebones.MasterServer.Msf.Client.Lobbies.CreateAndJoin(
            factory,
            createLobbyCustomData,
            (lobby, error) =>
            {
                // Finished before checking the result, so the loading indicator closes on both
                // success and failure.
                loadingPromise.Finish();

                // A null lobby means failure: the error is shown in a dialog box and logged with
                // the factory name, and the window stays open.
                if (lobby == null)
                {
                    Barebones.MasterServer.Msf.Events.Fire(
                        Barebones.MasterServer.Msf.EventNames.ShowDialogBox,
                        Barebones.MasterServer.DialogBoxData.CreateError(error));

                    Logs.Error(error + " (Factory: " + factory + ")");
                    return;
                }

                LobbyPanelManager.singleton.HideWindow(transform.GetChild(0).GetComponent<RectTransform>());

                // Without a player list the camera does not move and no listener is set; only an
                // error is logged.
                if (LobbyPlayerList.singleton != null)
                {
                    Kamera3DMenu.instance.GoToLobbyPosition();
                    lobby.SetListener(LobbyPlayerList.singleton);
                }
                else
                {
                    Logs.Error("Please set LobbyUi property in the inspector");
                }
            });
    }

    /// <summary>
    /// Serializable so Unity can store and show it in the inspector.
    /// </summary>
    [System.Serializable]
    public class CustomPair
    {
        public string Key;
        public string Value;

        public CustomPair(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
