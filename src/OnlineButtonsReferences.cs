using UnityEngine;

/// <summary>
/// Script that references button to enable or diable them.
/// </summary>
public class OnlineButtonsReferences : MonoBehaviour
{
    public Menu3DButton[] onlineButtons;

    void Start()
    {
        // MSFClientController.singleton must exist before this Start runs. The buttons are enabled
        // at once.
        MSFClientController.singleton.onlineButtons = onlineButtons;
        MSFClientController.singleton.SetOnlineButtonsInteractable(true);
    }
}
