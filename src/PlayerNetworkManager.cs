using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The player's game actions: the hole, the axe, fruit removal, watching players, the training restart,
/// the hole's start and the game's end. The player object stays across the holes' scenes.
/// </summary>
public class PlayerNetworkManager : NetworkBehaviour
{
    [HideInInspector] public PlayerNetworkStats playerNetworkStats;
    [SyncVar] public int randomObjectIndex; // the random object's texture variant (PlayerNetworkStats.ChangeTextureForObject)

    bool dohral; // the ball is in this hole

    void Awake()
    {
        playerNetworkStats = GetComponent<PlayerNetworkStats>();
        DontDestroyOnLoad(gameObject);
    }

    public override void OnStartLocalPlayer()
    {
        playerNetworkStats.isSpectated = true;
        SceneCameraScript.SetLastPlayerCamera(GetComponent<PlayerNetworkSetup>().thisCamera);
    }

    GameObject Ovladanie => GetComponent<ControlsRef>().controls;

    public void HoleHited()
    {
        if (dohral) return;
        dohral = true;
        playerNetworkStats.HoleEnd();
        Ovladanie.GetComponent<ClickRenderLineScript>().enabled = false;
        playerNetworkStats.ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
        var round = RoundManager.singleton;
        if (round != null && round.matchType == MatchType.Training) UlozHviezdy();
        CmdProvideRoundCompletedToServer(false);
    }

    // Training: the hole's best stars, where HoleElementInit reads them.
    void UlozHviezdy()
    {
        var s = playerNetworkStats;
        var kluc = PlayerPrefsConstants.HoleStars(s.currentLevel, s.actualHoleIndex + 1);
        var hviezdy = Hviezdy(s.GetActualStrokes(), LevelPairs.levelPairs[s.currentLevel, s.actualHoleIndex]);
        if (hviezdy > PlayerPrefs.GetInt(kluc)) PlayerPrefs.SetInt(kluc, hviezdy);
    }

    // Under par 3 stars, par 2, over par 1, the stroke limit (kept negative) 0.
    static int Hviezdy(int udery, int par)
    {
        return udery <= 0 ? 0 : udery < par ? 3 : udery == par ? 2 : 1;
    }

    // The axe knocks the ball back where it was before the shot.
    public void HitedByAxe()
    {
        GetComponent<PlayerSyncPosition>().ResetBallToLastPosition();
    }

    [Command]
    public void CmdDestroyObject(GameObject go)
    {
        NetworkServer.Destroy(go);
    }

    // The hole is over for this player (maxStrokes: it ended at the stroke limit).
    [Command]
    public void CmdProvideRoundCompletedToServer(bool maxStrokes)
    {
        playerNetworkStats.RpcSetScoreboardCompleted(true);
        if (RoundManager.singleton != null) RoundManager.singleton.HoleCompleted(this);
    }

    public void SwitchToNextPlayer()
    {
        Sleduj(1);
    }

    public void SwitchToPreviousPlayer()
    {
        Sleduj(-1);
    }

    // Watches the next or previous player: their camera, their strokes on the stroke text.
    void Sleduj(int krok)
    {
        var hraci = FindObjectsOfType<PlayerNetworkStats>().OrderBy(h => h.playerName).ToList();
        var n = hraci.Count;
        var novy = hraci[((hraci.FindIndex(h => h.isSpectated) + krok) % n + n) % n];
        foreach (var h in hraci)
        {
            h.isSpectated = false;
            h.GetComponent<PlayerNetworkSetup>().thisCamera.SetActive(h == novy);
        }
        novy.SetSpectated(true);
        SceneCameraScript.SetLastPlayerCamera(novy.GetComponent<PlayerNetworkSetup>().thisCamera);
    }

    // Training: the hole again, its strokes and fruit reset, the ball at its start.
    public void RestartHole()
    {
        playerNetworkStats.StopCoroutine("WaitForStrokeEnd");
        playerNetworkStats.RestartHole();
        RoundManager.singleton.RestartHole();
    }

    [ClientRpc]
    public void RpcStartHole(int level, int hole, Vector3 start)
    {
        dohral = false;
        GetComponent<PlayerSyncPosition>().PolozLoptu(start);
        playerNetworkStats.RpcSetLevelAndStartHole(level, hole, false);
        if (!isLocalPlayer) return;
        Ovladanie.GetComponent<ClickRenderLineScript>().enabled = true;
        playerNetworkStats.CmdSetScoreboardCompleted(false);
        playerNetworkStats.UpdateActualStrokeText("0");
    }

    // The end panel with strokes and fruit; the fruit (in training its share) goes to the balance.
    [ClientRpc]
    public void RpcGameEnd()
    {
        if (!isLocalPlayer) return;
        var s = playerNetworkStats;
        int udery = 0, ovocie = s.totalScore[18], par = 0;
        for (var i = 0; i < 18; i++)
        {
            udery += Mathf.Abs(s.totalStrokes[i]);
            if (s.totalStrokes[i] != 0) par += LevelPairs.levelPairs[s.currentLevel, i];
        }
        var trening = RoundManager.singleton != null && RoundManager.singleton.matchType == MatchType.Training;
        var zisk = trening ? (int)(ovocie * LobbyInfo.trainingMultiplier) : ovocie;
        CurrencyManager.AddFruits(zisk);
        GameObject panel;
        Button menu;
        if (trening)
        {
            panel = GUIReferences.endGameStarsPanel;
            menu = GUIReferences.mainMenuEndStarsButton;
            GUIReferences.strokesEndStarsText.text = udery.ToString();
            GUIReferences.fruitsEndStarsText.text = zisk.ToString();
            var hviezdy = Hviezdy(udery, par);
            for (var i = 0; i < GUIReferences.starsEndParent.childCount; i++)
                GUIReferences.starsEndParent.GetChild(i).gameObject.SetActive(i < hviezdy);
        }
        else
        {
            panel = GUIReferences.endGamePanel;
            menu = GUIReferences.mainMenuEndButton;
            GUIReferences.strokesEndText.text = udery.ToString();
            GUIReferences.fruitsEndText.text = zisk.ToString();
            GUIReferences.bestEndText.text = FindObjectsOfType<PlayerNetworkStats>()
                .Min(h => h.totalStrokes.Take(18).Sum(Mathf.Abs)).ToString();
        }
        menu.onClick.RemoveAllListeners();
        menu.onClick.AddListener(trening ? UnetNetworkManager.sSingleton.OnDisconnectHostClick : UnetNetworkManager.sSingleton.OnDisconnectClientClick);
        panel.SetActive(true);
        var animacia = panel.GetComponentInChildren<FruitsAnimationController>();
        if (animacia != null) animacia.Initialize(zisk);
    }
}
