using System;
using UnityEngine;
using UnityEngine.UI;

// Gives the daily fruit once a day; the day of the last reward is kept in PlayerPrefs.
public class DailyRewardManager : MonoBehaviour
{
    public int reward = 50;
    public GameObject rewardPanel;
    public Text rewardText;

    public bool CheckDaily()
    {
        string dnes = DateTime.Today.ToString("yyyy-MM-dd");
        if (PlayerPrefs.GetString(PlayerPrefsConstants.DAILY_REWARD_DAY, "") == dnes)
            return false;
        PlayerPrefs.SetString(PlayerPrefsConstants.DAILY_REWARD_DAY, dnes);
        CurrencyManager.AddFruits(reward);
        rewardText.text = "Daily reward: +" + reward + " fruit";
        rewardPanel.SetActive(true);
        Debug.Log(rewardText.text);
        return true;
    }

    public void Close()
    {
        rewardPanel.SetActive(false);
    }
}
