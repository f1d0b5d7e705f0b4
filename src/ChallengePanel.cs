/*
 * Shows a challenge dialog for a received packet, titled with its target user, and sends or
 * cancels that challenge through the master-server client.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class ChallengePanel : MonoBehaviour
{
    public Text Title;

    public WaitingPanel waitingPanel;

    private string titlePrefix = "Challenge";

    private ChallengePacket packet;


    void Awake()
    {
    }

    public void Show(ChallengePacket packet)
    {
        this.packet = packet;
        Title.text = titlePrefix + " " + packet.UserTo;
        LobbyPanelManager.singleton.ShowWindow(transform.GetChild(0).GetComponent<RectTransform>());
    }

    public void OnChallengeClick()
    {
        MSFClientController.singleton.SendChallengeRequest(packet);
    }

    public void CancelChallenge()
    {
        // Cancelling sends the stored packet with the CancelChallenge op code. On success the
        // waiting panel closes; otherwise an error dialog appears, the response is logged and the
        // panel stays open.
        var msg = Msf.Create.Message((short)MessageOpCodes.CancelChallenge, packet);

        Msf.Client.Connection.SendMessage(msg, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Something went wrong. Can't cancel challenge, try again later"));

                Debug.LogError(this.GetType() + " | Problem with canceling challenge request - " + response.AsString());
                return;
            }

            waitingPanel.Close();
        });
    }
}
