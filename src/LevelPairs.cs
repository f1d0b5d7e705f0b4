/*
 * Fills a scoreboard row with per-hole values for the current map or level.
 */
using UnityEngine;

public class LevelPairs : MonoBehaviour {

    /// <summary>
    /// Two rows of 19 values; in both rows the last value equals the sum of the other 18 (77 and
    /// 106).
    /// </summary>
    public static int[,] levelPairs = new int[2, 19] { { 2, 2, 5, 5, 5, 3, 4, 4, 5, 5, 4, 6, 3, 5, 5, 5, 5, 4, 77 }, { 5, 5, 7, 6, 9, 7, 5, 6, 3, 7, 6, 6, 5, 6, 5, 5, 5, 8, 106 } };

    void Start ()
    {
        SetUpScoreboard();
    }

   void SetUpScoreboard()
   {
        // Cell texts go to children 1 through 19, so child 0 is not written. The first index must
        // be 0 or 1.
        for (int i = 0; i < 19; i++)
        {
            // MapManager takes precedence; when neither singleton exists, nothing is filled.
            if (MapManager.singleton != null)
            {
                transform.GetChild(i + 1).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = levelPairs[MapManager.singleton.currentlySelectedMap, i].ToString();
            }
            else if (RoundManager.singleton != null)
                transform.GetChild(i + 1).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = levelPairs[RoundManager.singleton.level, i].ToString();
        }            
   }
}
