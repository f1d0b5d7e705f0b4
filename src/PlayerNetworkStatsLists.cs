using UnityEngine;
using UnityEngine.Networking;

public partial class PlayerNetworkStats
{
    // A change of the stroke or fruit lists shows on the player's scoreboard row, and the strokes
    // of the actual hole on the stroke text while this player is the one watched.
    private void OnStrokeChanged(SyncListInt.Operation op, int index)
    {
        if (totalStrokes.Count < 19) return;
        UpdateScoreboardHolesOnServer(index);
        if (index == actualHoleIndex && isSpectated)
            UpdateActualStrokeText(Mathf.Abs(totalStrokes[index]).ToString());
    }

    private void OnScoreChanged(SyncListInt.Operation op, int index)
    {
        if (totalScore.Count == 19) UpdateScoreboardScoresOnServer(index);
    }
}
