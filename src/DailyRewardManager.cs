/*
 * Handles the daily login reward. CheckDaily compares now with the saved LAST_DAY to decide
 * whether to show the panel and whether the streak continues. ShowRewards marks claimed days, and
 * GiveReward pays from rewards, advances the streak and stores today.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardManager : MonoBehaviour
{
    public int[] rewards;
    public Text fruitsText;

    void Start()
    {

    }



    public bool CheckDaily()
    {
        // Nothing is offered until the fruit balance key exists.
        if (!PlayerPrefs.HasKey(PlayerPrefsConstants.FRUITS)) return false;

        if (PlayerPrefs.HasKey(PlayerPrefsConstants.LAST_DAY))
        {

            string lastDay = PlayerPrefs.GetString(PlayerPrefsConstants.LAST_DAY);


            // The date is saved with Convert.ToString and parsed with Convert.ToDateTime, both in
            // the current culture.
            var oldDate = Convert.ToDateTime(lastDay);
            var nowDate = DateTime.Now;

            var result = nowDate.Subtract(oldDate);


            // Days counts whole elapsed days: 30 hours gives 1 and keeps the streak, 50 hours
            // gives 2 and resets it to 1, and under 24 hours returns false.
            if (result.Days == 1)
            {
                ShowRewards(true);
                return true;
            }
            else if (result.Days >= 2)
            {
                PlayerPrefs.SetInt(PlayerPrefsConstants.REWARD_DAYS_STREAK, 1);
                ShowRewards(true);
                return true;
            }
        }
        else
        {
            PlayerPrefs.SetInt(PlayerPrefsConstants.REWARD_DAYS_STREAK, 1);
            ShowRewards(true);
            return true;
        }
        return false;
    }

    public void ShowRewards(bool show)
    {
        gameObject.SetActive(show);
        int progress = PlayerPrefs.GetInt(PlayerPrefsConstants.REWARD_DAYS_STREAK);

        Transform rew = gameObject.transform.GetChild(0);

        // Children 1 to 5 are the day slots; up to progress of them get the claimed mark.
        for (int i = 1; i <= progress && i <= 5; i++)
        {
            rew.GetChild(i).GetComponent<DailyRewardRef>().claimed.SetActive(true);
        }
    }

    public void GiveReward()
    {
        int progress = PlayerPrefs.GetInt(PlayerPrefsConstants.REWARD_DAYS_STREAK);


        int currency = PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS);

        int day = progress;
        // Streaks past five keep paying the fifth reward: streak 2 pays rewards[1], and streak 8
        // pays rewards[4].
        if (day > 5) day = 5;

        currency += rewards[day - 1];

        PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, currency);

        progress += 1;



        PlayerPrefs.SetInt(PlayerPrefsConstants.REWARD_DAYS_STREAK, progress);
        PlayerPrefs.SetString(PlayerPrefsConstants.LAST_DAY, Convert.ToString(DateTime.Now));

        fruitsText.text = currency.ToString();
    }

}
