/*
 * Handles the in-game menu buttons and panels. Showing the scoreboard hides the click controls and
 * turns off the click sphere collider; closing it restores both. A static counter tracks open
 * panels, so the collider returns only when every panel is closed. Start binds the disconnect
 * button to the client or host handler, and in training matches it also binds the restart handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Barebones.MasterServer;
using UnityEngine.Events;

public class ButtonManagerScript : MonoBehaviour
{

    public static ButtonManagerScript singleton; // appka moze mat len jednu instanciu tohto scriptu

    public GameObject ScoreBoard;

    public Button disconnectBtn, restartBtn;


    private static int pocetPanelov;

    void Awake()
    {
        #region Singleton
        // A newer instance wins: the previous instance's whole GameObject is destroyed.
        if (singleton != null)
        {
            Destroy(singleton.gameObject);
            Debug.LogError("singleton zniceny");
        }
        singleton = this;
        #endregion
        // While connected to the master server, an instance not tagged "GUI" stops persisting
        // across scenes and deactivates itself.
        if (Msf.Client.Connection != null && Msf.Client.Connection.IsConnected && this.gameObject.tag != "GUI")
        {
            GetComponent<DontDestroyOnLoad>().dontDestroyOnLoad = false;
            gameObject.SetActive(false);
        }
    }

    void Start()
    {
        pocetPanelov = 0;
        // nastavenie eventu pre tlacidlo disconnectu
        disconnectBtn.onClick.RemoveAllListeners();
        // After the runtime listeners are cleared, exactly one disconnect handler is chosen by
        // whether this instance runs as the server.
        if (!UnetNetworkManager.sSingleton.isServer)
        {
            disconnectBtn.onClick.AddListener(UnetNetworkManager.sSingleton.OnDisconnectClientClick);
        }
        else
        {
            disconnectBtn.onClick.AddListener(UnetNetworkManager.sSingleton.OnDisconnectHostClick);
        }

        // ak je training mode, tak sa mozeme restortnut
        if (RoundManager.singleton != null && RoundManager.singleton.matchType == MatchType.Training)
        {
            restartBtn.onClick.AddListener(OnRestartClick);
        }
    }


    public void ShowScoreBoard()
    {

        ScoreBoard.SetActive(true);
        SetClickColliderEnabled(false);
        VypniOvladanie();
    }

    /// <summary>
    /// Has the same effect as ShowScoreBoard, including raising the open-panel count.
    /// </summary>
    public void ShowPreGui()
    {
        ScoreBoard.SetActive(true);
        SetClickColliderEnabled(false);
        VypniOvladanie();
    }


    public void CloseScoreBoard()
    {
        ScoreBoard.SetActive(false);
        SetClickColliderEnabled(true);
        ZapniOvladanie();
    }

    public void NextPlayer()
    {
        PlayerReferences.localPlayer.GetComponent<PlayerNetworkManager>().SwitchToNextPlayer();
    }
    public void PreviousPlayer()
    {
        PlayerReferences.localPlayer.GetComponent<PlayerNetworkManager>().SwitchToPreviousPlayer();
    }

    public void SetClickCollider(bool enabled)
    {
        SetClickColliderEnabled(enabled);
    }

    /// <summary>
    /// Disabling raises the open-panel count and always turns the collider off. Enabling lowers the
    /// count and turns the collider on only when the count is zero or below, then clamps it back to
    /// zero. Example: with two panels open the count is 2; closing one leaves 1 and the collider
    /// stays off, and closing the second reaches 0 and turns it on.
    /// </summary>
    public static void SetClickColliderEnabled(bool enabled)
    {
        if (!enabled)
        {
            pocetPanelov++;
        }
        else
        {
            pocetPanelov--;
        }

        if (enabled && pocetPanelov <= 0 || !enabled)
        {
            ClickRenderLineScript.skript.GetComponent<SphereCollider>().enabled = enabled;
            if (pocetPanelov < 0)
                pocetPanelov = 0;
        }
    }

    /// <summary>
    /// Clears the panel count without touching the collider.
    /// </summary>
    public static void ResetPocetPanelov()
    {
        pocetPanelov = 0;
    }

    public void OnRestartClick()
    {
        PlayerReferences.localPlayer.GetComponent<PlayerNetworkManager>().RestartHole();
        ZapniOvladanie();
    }

    public void ResetClick()
    {
        VypniOvladanie();
    }

    public void ResetNoClick()
    {
        ZapniOvladanie();
    }



    public void VypniOvladanie()
    {
        // Acts only for control scheme index 1: it hides the GUI controls and clears the local
        // player's drag line.
        if (ControlsController.actualControlsIndex == 1)
        {
            GUIReferences.controls.SetActive(false);
            PlayerReferences.localPlayer.GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().ClearLineRenderer(true);
        }
    }
    /// <summary>
    /// Mirrors VypniOvladanie for scheme 1: it shows the controls and restarts line rendering.
    /// </summary>
    public void ZapniOvladanie()
    {
        if (ControlsController.actualControlsIndex == 1)
        {
            GUIReferences.controls.SetActive(true);
            PlayerReferences.localPlayer.GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().StartRender();
        }
    }




}
