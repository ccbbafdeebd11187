/*
 * Panel component that publishes itself through the static skript field on Awake, checks the daily
 * reward each time it is enabled and then every recheckTime seconds from Update, and offers button
 * actions for the leaderboard UI and an external link.
 */
using UnityEngine;

public class OnEnableMainPanel : MonoBehaviour
{
    public static OnEnableMainPanel skript;

    public DailyRewardManager reward;

    private float timer = 0.0f;
    public float recheckTime = 1.0f;

    public void Awake()
    {
        skript = this;
    }

    public void OnEnable()
    {
        reward.CheckDaily();
    }

    public void Recheck()
    {

    }

    public void Update()
    {
        timer += Time.deltaTime;
        if (timer >= recheckTime)
        {
            timer = reward.CheckDaily() ? 24 * 3600 : recheckTime;
            timer = 0.0f;
        }
    }

    public void ZobrazLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void PresmerujNaGoolePlayGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.google.android.play.games");
    }
}
