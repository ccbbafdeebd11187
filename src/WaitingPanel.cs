using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel shown to the player who sent a challenge: waiting for the friend, then the friend's answer.
/// </summary>
public class WaitingPanel : MonoBehaviour
{
    public Text text;

    public void Show(string user)
    {
        SetText("Waiting for " + user + "...");
    }

    public void AcceptedShow(string user)
    {
        SetText(user + " accepted your challenge!");
    }

    public void DeclineShow(string user)
    {
        SetText(user + " declined your challenge.");
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void SetText(string message)
    {
        text.text = message;
        gameObject.SetActive(true);
    }
}
