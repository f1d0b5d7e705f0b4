/*
 * Runs the main menu panel: on each enable, and while running every recheckTime seconds, it asks
 * the daily reward manager to check, and Recheck chooses between offline play, a sign-in prompt or
 * starting login. The static skript field exposes the most recently awoken instance to other
 * scripts.
 */
using UnityEngine;
using UnityEngine.UI;
using Barebones.MasterServer;

public class OnEnableMainPanel : MonoBehaviour
{
    public DailyRewardManager reward;

    public static OnEnableMainPanel skript;
    public float recheckTime = 1.0f;
    private float timer;

    public void Awake()
    {
        skript = this;
    }
    public void OnEnable()
    {
        reward.CheckDaily();
    }

    /// <summary>
    /// The Retry buttons call Recheck again, so the dialog keeps returning until the device is
    /// reachable and a username is set; an empty username never reaches StartLogin.
    /// </summary>
    public void Recheck()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("No internet connection, you are offline...", "Retry", Recheck, "Play offline", MSFClientController.singleton.GoToStateOffline, true));
        }
        else if (ReklamySkript.uzivatelskeMeno.Length < 1)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("You must be logged in <color=#E8E8E8FF>google play games</color>", "Play offline", MSFClientController.singleton.GoToStateOffline, "Google play games", PresmerujNaGoolePlayGames, true,"Retry",Recheck));
        }
        else
        {
            MSFClientController.singleton.StartLogin(ReklamySkript.uzivatelskeMeno);
        }
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Menu3DButton.currentPanel == Menu3DButton.Panel.MainMenu)
            {
                ReklamySkript.instance.ZobrazInterstitial();
            }
        }
        timer += Time.deltaTime;
        // Once recheckTime elapses, CheckDaily runs and the timer always ends at zero, so with 1.0
        // the check fires about once per second.
        if (timer >= recheckTime)
        {
            timer = (reward.CheckDaily()) ? timer=60 * 24 * 60 :  recheckTime;
            timer = 0;
        }
    }
    public void ZobrazLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void PresmerujNaGoolePlayGames()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.google.android.play.games");
        Recheck();
    }
}
