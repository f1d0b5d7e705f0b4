/*
 * Shows the challenger a waiting message with a cancel button, then the friend's answer without
 * it. An answer starts a coroutine that closes the panel after closeDelay seconds, and zatvaranie
 * holds that coroutine so that Show, Close or a newer answer can stop it first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The challenger's wait for the friend's answer; the answer stays shown for closeDelay seconds.
public class WaitingPanel : MonoBehaviour
{
    public Text text;
    public GameObject cancelButton;
    public float closeDelay = 2f;

    private IEnumerator zatvaranie;

    public void Show(string user)
    {
        Zastav();
        gameObject.SetActive(true);
        cancelButton.SetActive(true);
        text.text = "Waiting for " + user + "...";
    }

    public void AcceptedShow(string user)
    {
        Odpoved(user + " accepted the challenge!");
    }

    public void DeclineShow(string user)
    {
        Odpoved(user + " declined the challenge");
    }

    public void Close()
    {
        Zastav();
        gameObject.SetActive(false);
    }

    private void Odpoved(string sprava)
    {
        // The panel is activated before StartCoroutine is called, because Unity refuses to start a
        // coroutine on an inactive object.
        gameObject.SetActive(true);
        cancelButton.SetActive(false);
        text.text = sprava;
        Zastav();
        zatvaranie = ZatvorPo();
        StartCoroutine(zatvaranie);
    }

    private void Zastav()
    {
        if (zatvaranie != null) StopCoroutine(zatvaranie);
        zatvaranie = null;
    }

    private IEnumerator ZatvorPo()
    {
        yield return new WaitForSeconds(closeDelay);
        zatvaranie = null;
        Close();
    }
}
