/*
 * Fills in the smaller menu panels once BuildMenu has created their components. Wire sets the
 * fields of the reward, currency, statistics, unlock and waiting panels and adds the queue and
 * random toggles, so DuelPanel under main and CreateServer under ui must already exist. Popups,
 * RequestRow, DialogBox and Loading each build one piece under a parent they are given.
 */
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;

// The menu's smaller panels: reward, fruit, statistics, unlock, waiting and challenge panels, queue and random
// toggles, popups, request rows, and the framework's dialog and loading UI.
public static partial class Scenes
{
    static void Wire(DailyRewardManager reward, CurrencyManager currency, StatisticsManager stats,
        UnlockPanel unlock, WaitingPanel waiting, ChallengePanel challenge, Transform ui, Transform main)
    {
        reward.rewardPanel = reward.transform.Go("RewardPanel", false);
        reward.rewardText = reward.rewardPanel.transform.Txt("Text");
        reward.rewardPanel.transform.Btn("CloseButton", reward.Close);
        currency.fruitsPanel = currency.transform.Go("FruitsPanel", false);
        currency.fruitsText = currency.fruitsPanel.transform.Txt("Text");
        stats.panel = stats.transform.Go("Panel", false);
        var sp = stats.panel.transform;
        stats.gamesText = sp.Txt("Games");
        stats.wonText = sp.Txt("Won");
        stats.elo1Text = sp.Txt("Elo1");
        stats.elo9Text = sp.Txt("Elo9");
        stats.elo18Text = sp.Txt("Elo18");
        // Unlock and waiting hide their whole object, while reward, currency and statistics hide
        // only a child panel.
        unlock.gameObject.SetActive(false);
        var ut = unlock.transform;
        unlock.nameText = ut.Txt("Name");
        unlock.costText = ut.Txt("Cost");
        unlock.messageText = ut.Txt("Message");
        unlock.image = ut.Img("Image");
        ut.Btn("BuyButton", unlock.OnBuyClick);
        ut.Btn("CloseButton", unlock.Close);
        waiting.gameObject.SetActive(false);
        waiting.text = waiting.transform.Txt("Text");
        // The waiting panel's cancel button calls the challenge panel's CancelChallenge.
        waiting.cancelButton = waiting.transform.Btn("CancelButton", challenge.CancelChallenge).gameObject;
        // Queue type (1, 9, 18 holes) in the duel panel; the random setting in the create window.
        var duel = main.Find("DuelPanel");
        // DuelPanel must exist as a direct child of main; Transform.Find also finds it while it is
        // inactive.
        foreach (var holes in new[] { 1, 9, 18 })
        {
            var q = duel.Add<QueueTypeToggles>("Queue" + holes);
            q.holes = holes;
            // Only the toggle matching QueueTypeToggles.type starts on; for example, with type 9
            // only Queue9 is on.
            q.gameObject.AddComponent<Toggle>().isOn = holes == QueueTypeToggles.type;
            q.GetComponent<Toggle>().onValueChanged.AddListener(q.OnValueChanged);
        }
        // CreateServer's child 0 is its Window, so the random toggle sits inside the create
        // window.
        var random = ui.Find("CreateServer").GetChild(0).Add<RandomToggle>("Random");
        random.gameObject.AddComponent<Toggle>().onValueChanged.AddListener(random.OnValueChanged);
    }

    static void Popups(PopupPanelManager popups)
    {
        popups.popup = popups.transform.Go("Popup", false);
        var t = popups.popup.transform;
        popups.text = t.Txt("Text");
        popups.acceptButton = t.Btn("AcceptButton");
        popups.declineButton = t.Btn("DeclineButton");
    }

    static void RequestRow(RequestElement row)
    {
        row.usernameText = row.transform.Txt("Username");
        row.transform.Btn("AcceptButton", row.OnAcceptClick);
        row.transform.Btn("DeclineButton", row.OnDeclineClick);
    }

    static DialogBoxUi DialogBox(Transform p)
    {
        var d = p.Add<DialogBoxUi>("DialogBox");
        var t = (d.Panel = d.transform.Go("Panel", false)).transform;
        d.Text = t.Txt("Text");
        d.Input = t.Input("Input");
        d.Button1 = t.Btn("Button1");
        d.Button2 = t.Btn("Button2");
        d.Button3 = t.Btn("Button3");
        // The buttons are under the inactive Panel, so the search has to include inactive objects
        // to reach the Text child that Btn adds.
        d.Button1Text = d.Button1.GetComponentInChildren<Text>(true);
        d.Button2Text = d.Button2.GetComponentInChildren<Text>(true);
        d.Button3Text = d.Button3.GetComponentInChildren<Text>(true);
        d.CloseButton = t.Btn("CloseButton");
        return d;
    }

    static LoadingUi Loading(Transform p)
    {
        var l = p.Add<LoadingUi>("Loading");
        l.Panel = l.transform.Go("Panel", false);
        l.Text = l.Panel.transform.Txt("Text");
        // The spinner image under the hidden panel gets a RotatingImage.
        l.Panel.transform.Img("Spinner").gameObject.AddComponent<RotatingImage>();
        return l;
    }
}
