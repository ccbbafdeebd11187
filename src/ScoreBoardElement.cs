/*
 * Shows one player's row on a scoreboard. Child i of holesParentTransform holds the Text for hole
 * i, and child 18 holds the total. Strokes are written and read back as text, where "-" means no
 * strokes yet. The score setters have empty bodies, and GetTotalScore returns 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBoardElement : MonoBehaviour {
    public Text usernameText;
    public Transform holesParentTransform;

    /// <summary>
    /// holeIndex has to be a valid child index of holesParentTransform.
    /// </summary>
    public void SetStrokesOnHoleIndex(int holeIndex, int strokes) {
        holesParentTransform.GetChild(holeIndex).GetComponentInChildren<Text>().text = strokes.ToString();
    }
    public void SetTotalStrokes(int strokes) {
        holesParentTransform.GetChild(18).GetComponentInChildren<Text>().text = strokes.ToString();
    }

    /// <summary>
    /// Reads the current total back from the text, treating "-" as 0, and then adds to it. For
    /// example, "-" plus 4 shows "4", and adding 3 more shows "7". Text that is neither "-" nor a
    /// number makes int.Parse throw.
    /// </summary>
    public void AddTotalStrokes(int strokesToAdd) {
        var text = holesParentTransform.GetChild(18).GetComponentInChildren<Text>();
        var strokes = text.text != "-" ? int.Parse(text.text) : 0;

        strokes += strokesToAdd;

        text.text = strokes.ToString();
    }

    public void SetScoreOnHoleIndex(int holeIndex, int score) {

    }
    public void SetTotalScore(int score) {

    }

    public void AddTotalScore(int scoreToAdd) {

    }

    /// <summary>
    /// The loop covers every child, including the total cell, so the whole row takes the color.
    /// </summary>
    public void SetAsLocal(Color color) {
        usernameText.color = color;

        foreach (Transform child in holesParentTransform) {
            child.GetComponentInChildren<Text>().color = color;
        }
    }

    public void SetHoleCompleted(int holeIndex, bool completed) {
        holesParentTransform.GetChild(holeIndex).GetComponentInChildren<Text>().fontStyle = completed ? FontStyle.Bold : FontStyle.Normal;
    }

    public void SetName(string playerName) {
        usernameText.text = playerName;
    }

    /// <summary>
    /// Makes the hole cell bold as well as changing its color.
    /// </summary>
    public void SetHoleNormal(int holeIndex, Color color) {
        Text text = holesParentTransform.GetChild(holeIndex).GetComponentInChildren<Text>();
        text.fontStyle = FontStyle.Bold;
        text.color = color;
    }

    /// <summary>
    /// Uses the same rule as AddTotalStrokes: when the total reads "-", it returns 0.
    /// </summary>
    public int GetTotalStrokes() {
        var strokesText = holesParentTransform.GetChild(18).GetComponentInChildren<Text>().text;
        int strokes = 0;
        if(strokesText != "-") {
            strokes = int.Parse(strokesText);
        }
        return strokes;
    }

    public int GetTotalScore() {
        return 0;
    }
}
