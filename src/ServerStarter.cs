using UnityEngine;
using UnityEngine.UI;
using Barebones.MasterServer;

public class ServerStarter : BasicsMsfStarterUi
{
    /// <summary>
    /// odkaz na inputfield pre pocet hracov hracov
    /// </summary>
    public InputField hraci;
    /// <summary>
    /// odkaz na inputfield pre pocet ediciii
    /// </summary>
    public InputField edicie;
    /// <summary>
    /// odkaz na matchmaker - pozadovany pocet hracov a ediciiii sa nastavi pri spusteni mastra
    /// </summary>
    public CustomMatchmaker matchmaker;

    private int hraciPocet;
    private int ediciePocet;

	// Use this for initialization
	private void Start ()
    {
        // int.Parse throws on empty or non-numeric text, which aborts Start before the click
        // listener is added.
        hraciPocet = int.Parse(hraci.text);
        ediciePocet = int.Parse(edicie.text);
        // A mismatch is only logged. The input field values are applied to the matchmaker when the
        // button is clicked.
        if(hraciPocet != matchmaker.PlayersPerMatch)
        {
            Debug.LogError(GetType() +" | Start() - pocet hracov pre zapas sa nezhoduje, pouzije sa z inputfieldu");
        }
        if (ediciePocet != matchmaker.pocetEdicii)
        {
            Debug.LogError(GetType() + " | Start() - pocet edicii sa nezhoduje, pouzije sa z inputfieldu");
        }
        StartMasterButton.onClick.AddListener(OnClick);
    }

    private void Update()
    {
        // The start button is hidden while a master server is running.
        StartMasterButton.gameObject.SetActive(!MasterServerBehaviour.IsMasterRunning);
    }

    private void OnClick()
    {
        // The fields are parsed again because they may have been edited after Start. The values
        // are pushed to the matchmaker before the server starts.
        hraciPocet = int.Parse(hraci.text);
        ediciePocet = int.Parse(edicie.text);
        matchmaker.PlayersPerMatch = hraciPocet;
        matchmaker.pocetEdicii = ediciePocet;
        FindObjectOfType<MasterServerBehaviour>().StartServer(int.Parse(Port.text));
    }
}
