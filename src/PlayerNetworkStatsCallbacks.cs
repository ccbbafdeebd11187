using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The SyncListInt callbacks of PlayerNetworkStats: a changed entry updates the scoreboard (a
/// changed total of the local player's ranks its row on the server) and, for the hole being
/// played, the stroke text; a stroke count set to minus the maximum means the
/// player ran out of strokes or of time.
/// </summary>
public partial class PlayerNetworkStats
{
    bool outOfStrokes;

    void OnStrokeChanged(SyncListInt.Operation op, int index)
    {
        if (playerScoreBoard == null || totalStrokes.Count < 19 || index < 0 || index >= totalStrokes.Count)
            return;
        playerScoreBoard.SetStrokesOnHoleIndex(index, Mathf.Abs(totalStrokes[index]));
        playerScoreBoard.SetTotalStrokes(totalStrokes[18]);
        if (index == 18 && isLocalPlayer)
            CmdFindScorePosition();
        if (index != actualHoleIndex || !(isLocalPlayer || isSpectated))
            return;
        UpdateActualStrokeText(Mathf.Abs(totalStrokes[index]).ToString());
        if (!isLocalPlayer || GetComponent<PlayerNetworkManager>().roundCompleted)
            return;
        if (totalStrokes[index] >= 0 || outOfStrokes)
        {
            outOfStrokes = totalStrokes[index] < 0;
            return;
        }
        outOfStrokes = true;
        if (RoundManager.singleton != null && RoundManager.singleton.remainingTime <= 0)
            OutOfTimeVypis();
        else
            StartCoroutine("WaitForStrokeEnd");
    }

    void OnScoreChanged(SyncListInt.Operation op, int index)
    {
        if (playerScoreBoard == null || totalScore.Count < 19 || index < 0 || index >= totalScore.Count)
            return;
        playerScoreBoard.SetScoreOnHoleIndex(index, Mathf.Abs(totalScore[index]));
        playerScoreBoard.SetTotalScore(totalScore[18]);
    }
}
