using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The server's round: the match type, the map (level), the holes to play and the stroke limit.
/// Each hole is its scene "Level{level}_Hole{n}" (the ball starts at its object "BallStart"); the
/// players, the in-game GUI and this object stay across them. When every player has finished a hole
/// the next one loads, after the last one the game ends.
/// </summary>
public class RoundManager : MonoBehaviour
{
    public static RoundManager singleton;

    public MatchType matchType;
    public int maxStrokesPerRound = 12;
    public int level;
    public int startHole = 1;
    public int pocetJamiek = 18;
    public float cakanieNaDalsiu = 3; // seconds to the next hole, while the par message shows

    int jamka, odohrate;
    readonly HashSet<PlayerNetworkManager> hotovi = new HashSet<PlayerNetworkManager>();

    void Awake()
    {
        singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= Nacitana;
        if (singleton == this) singleton = null;
    }

    public void StartRound()
    {
        jamka = startHole;
        odohrate = 0;
        NacitajJamku();
    }

    // Loads the actual hole again (training restart: the fruit back, the ball at the start).
    public void RestartHole()
    {
        StopAllCoroutines();
        NacitajJamku();
    }

    void NacitajJamku()
    {
        hotovi.Clear();
        SceneManager.sceneLoaded -= Nacitana;
        SceneManager.sceneLoaded += Nacitana;
        SceneManager.LoadScene("Level" + level + "_Hole" + jamka);
    }

    void Nacitana(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= Nacitana;
        if (!UnetNetworkManager.sSingleton.isNetworkActive) UnetNetworkManager.sSingleton.StartHost();
        StartCoroutine(ZacniJamku());
    }

    IEnumerator ZacniJamku()
    {
        yield return null; // the players' Start first
        var start = GameObject.Find("BallStart").transform.position;
        foreach (var p in FindObjectsOfType<PlayerNetworkManager>()) p.RpcStartHole(level, jamka, start);
    }

    public void HoleCompleted(PlayerNetworkManager hrac)
    {
        if (hotovi.Add(hrac) && hotovi.Count >= FindObjectsOfType<PlayerNetworkManager>().Length)
            StartCoroutine(DalsiaJamka());
    }

    IEnumerator DalsiaJamka()
    {
        yield return new WaitForSeconds(cakanieNaDalsiu);
        if (++odohrate >= pocetJamiek)
        {
            foreach (var p in FindObjectsOfType<PlayerNetworkManager>()) p.RpcGameEnd();
            yield break;
        }
        jamka = jamka % 18 + 1;
        NacitajJamku();
    }
}
