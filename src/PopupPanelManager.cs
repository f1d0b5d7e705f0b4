/*
 * Keeps friends' challenges and lobby invites in a first-in queue and shows only the oldest in one
 * popup. The accept and decline buttons both answer that oldest entry: it is removed and the popup
 * refreshed before its stored action runs, so a popup that the action adds lands behind any still
 * waiting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Popups for a friend's challenge or lobby invite: the oldest one shows, the others wait their turn.
public class PopupPanelManager : MonoBehaviour
{
    public GameObject popup;
    public Text text;
    public Button acceptButton, declineButton;

    private class Vyzva
    {
        public string od, sprava;
        public bool challenge;
        /// <summary>
        /// odmietnut stays null for a lobby invite, so declining one only dismisses it.
        /// </summary>
        public Action prijat, odmietnut;
    }

    private readonly List<Vyzva> cakajuce = new List<Vyzva>();

    void Awake()
    {
        acceptButton.onClick.AddListener(() => Odpovedz(true));
        declineButton.onClick.AddListener(() => Odpovedz(false));
    }

    public void ShowChallenge(ChallengePacket p)
    {
        // The map index is shown one-based (index 0 reads "Map 1"), while HoleIndex is shown
        // unchanged.
        Pridaj(new Vyzva
        {
            od = p.UserFrom, challenge = true,
            sprava = p.UserFrom + " challenges you!\nMap " + (p.MapIndex + 1) + ", " + p.PocetJamiek + " holes from hole " + p.HoleIndex + (p.IsRandom ? ", random" : ""),
            prijat = () => MSFClientController.singleton.AcceptChallenge(p),
            odmietnut = () => MSFClientController.singleton.DeclineChallenge(p)
        });
    }

    public void RemoveChallenge(ChallengePacket p)
    {
        // Drops every waiting challenge from that sender, whether it is showing or not; invites
        // from the same user stay because their challenge flag is false.
        cakajuce.RemoveAll(v => v.challenge && v.od == p.UserFrom);
        Zobraz();
    }

    public void ShowLobbyInvite(LobbyInvitePacket p)
    {
        Pridaj(new Vyzva
        {
            od = p.UserFrom,
            sprava = p.UserFrom + " invites you to lobby " + p.LobbyName,
            prijat = () => MSFClientController.singleton.JoinLobby(p.LobbyID, false)
        });
    }

    private void Pridaj(Vyzva v)
    {
        cakajuce.Add(v);
        Zobraz();
    }

    private void Zobraz()
    {
        popup.SetActive(cakajuce.Count > 0);
        if (cakajuce.Count > 0) text.text = cakajuce[0].sprava;
    }

    private void Odpovedz(bool prijat)
    {
        if (cakajuce.Count == 0) return;
        Vyzva v = cakajuce[0];
        cakajuce.RemoveAt(0);
        Zobraz();
        (prijat ? v.prijat : v.odmietnut)?.Invoke();
    }
}
