/*
 * Keeps the local ball and trail choice in static ints and in a static string dictionary. Start
 * seeds both keys with "0", then SetPreferences copies saved PlayerPrefs values over them.
 * SetBallIndex and SetTrailIndex update PlayerPrefs, the int and the dictionary together.
 * SetBallInfo and SetTrailInfo change only the int.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobbyInfo : MonoBehaviour
{
    public static readonly string BALL_INDEX_PROPERTY = "BallIndex";
    public static readonly string TRAIL_INDEX_PROPERTY = "TrailIndex";

    public static float trainingMultiplier = 0.2f;

    /// <summary>
    /// Static, so it is shared by every instance; values are decimal strings of the indexes.
    /// </summary>
    public static Dictionary<string, string> properties = new Dictionary<string, string>();

    [HideInInspector] public static int myBallIndex;
    [HideInInspector] public static int myTrailIndex;

    void Start()
    {
        // Add throws on a duplicate key, so each key is added only when missing.
        if (!properties.ContainsKey(BALL_INDEX_PROPERTY))
        {
            properties.Add(BALL_INDEX_PROPERTY, "0");
        }
        if (!properties.ContainsKey(TRAIL_INDEX_PROPERTY))
        {
            properties.Add(TRAIL_INDEX_PROPERTY, "0");
        }
        SetPreferences();
    }

    public static void SetPreferences()
    {
        // A missing key leaves both the int and the dictionary entry as they were, e.g. BallIndex
        // stays "0" from Start.
        if (PlayerPrefs.HasKey(PlayerPrefsConstants.SELECTED_BALL))
        {
            myBallIndex = PlayerPrefs.GetInt(PlayerPrefsConstants.SELECTED_BALL);
            properties[BALL_INDEX_PROPERTY] = myBallIndex.ToString();
        }
        if (PlayerPrefs.HasKey(PlayerPrefsConstants.SELECTED_TRAIL))
        {
            myTrailIndex = PlayerPrefs.GetInt(PlayerPrefsConstants.SELECTED_TRAIL);
            properties[TRAIL_INDEX_PROPERTY] = myTrailIndex.ToString();
        }
    }

    /// <summary>
    /// The dictionary and PlayerPrefs keep the old value, so a later SetPreferences overwrites this
    /// with the saved index.
    /// </summary>
    public void SetBallInfo(int index)
    {
        myBallIndex = index;
    }

    public void SetTrailInfo(int index)
    {
        myTrailIndex = index;
    }

    public static void SetBallIndex(int index)
    {
        PlayerPrefs.SetInt(PlayerPrefsConstants.SELECTED_BALL, index);
        myBallIndex = index;
        properties[BALL_INDEX_PROPERTY] = index.ToString();
    }

    public static void SetTrailIndex(int index)
    {
        PlayerPrefs.SetInt(PlayerPrefsConstants.SELECTED_TRAIL, index);
        myTrailIndex = index;
        properties[TRAIL_INDEX_PROPERTY] = index.ToString();
    }
}
