using Barebones.MasterServer;
using UnityEngine;

/// <summary>
/// Ads and sign-in. The name comes from the sign-in behind Social.localUser ("" when not signed in).
/// Ads are not rebuilt: an interstitial is logged and counted.
/// </summary>
public class ReklamySkript : MonoBehaviour
{
    public static ReklamySkript instance;
    public static string uzivatelskeMeno = "";
    public static int interstitials;

    private string meno; // null until the sign-in answers

    void Awake()
    {
        instance = this;
        Msf.Connection.Connected += SkusLogin;
    }

    void Start()
    {
        Social.localUser.Authenticate(ok =>
        {
            meno = ok ? Social.localUser.userName ?? "" : "";
            uzivatelskeMeno = meno;
            SkusLogin();
        });
    }

    void OnDestroy()
    {
        Msf.Connection.Connected -= SkusLogin;
    }

    // The login needs both the master connection and the signed-in name, whichever comes last;
    // each new connection logs in again (after offline play too, with the signed-in name).
    private void SkusLogin()
    {
        if (meno == null || !Msf.Connection.IsConnected || Msf.Client.Auth.IsLoggedIn)
            return;
        uzivatelskeMeno = meno;
        OnEnableMainPanel.skript.Recheck();
    }

    public void ZobrazInterstitial()
    {
        interstitials++;
        Debug.Log("Interstitial");
    }
}
