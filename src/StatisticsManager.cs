using UnityEngine;
using UnityEngine.UI;

// The statistics panel: games, wins and the three ratings (1, 9 and 18 holes) of the player.
public class StatisticsManager : MonoBehaviour
{
    public static StatisticsManager instance;

    public GameObject panel;
    public Text gamesText, wonText, elo1Text, elo9Text, elo18Text;

    private int total, won, elo1, elo9, elo18;

    void Awake()
    {
        if (!instance) instance = this; // the copy in a menu scene loaded again goes with its parent
    }

    public void ZapnutiePanela()
    {
        panel.SetActive(true);
        Ukaz();
    }

    public void SetPlayerStats(int total, int won, int elo1, int elo9, int elo18)
    {
        this.total = total;
        this.won = won;
        this.elo1 = elo1;
        this.elo9 = elo9;
        this.elo18 = elo18;
        Ukaz();
    }

    private void Ukaz()
    {
        gamesText.text = total.ToString();
        wonText.text = won + (total > 0 ? " (" + won * 100 / total + "%)" : "");
        elo1Text.text = elo1.ToString();
        elo9Text.text = elo9.ToString();
        elo18Text.text = elo18.ToString();
    }
}
