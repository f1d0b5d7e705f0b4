/*
 * Configures a networked player: the local copy enables its controls and camera, hides the menu
 * camera and links the GUI, while remote copies lose ball slowing and gravity.
 */
using UnityEngine;
using UnityEngine.Networking;
using BarebonesMOBA;

public class PlayerNetworkSetup : NetworkBehaviour {
    public GameObject controls;
    public GameObject thisCamera;
    public override void OnStartLocalPlayer ()
    {
        base.OnStartLocalPlayer();
        controls.SetActive(true);
        if(MSFClientController.singleton != null){
            MSFClientController.singleton.ShowMenuCamera(false);
        }
        thisCamera.SetActive(true);
        // This physics setting is global, so it affects every object on layer 9, not just this
        // player.
        Physics.IgnoreLayerCollision(9, 9, true);

        if(UnetNetworkManager.sSingleton.isServer == false || MSFClientController.singleton != null){
            Instantiate(MSFClientController.singleton.GUIPrefab);
            PlayerReferences.localPlayer = gameObject;
        }
        ControlsGUI.singleton.SetReference(controls.GetComponent<ClickRenderLineScript>());
    }

    private void Start(){
        if(isLocalPlayer == false){
            var ball = transform.Find("Ball").gameObject;
            Destroy(ball.GetComponent<BallSlowing>());
            ball.GetComponent<Rigidbody>().useGravity = false;
        }
    }

    /// <summary>
    /// This runs for every copy, local or remote, so removing any player shows the menu camera
    /// again.
    /// </summary>
    void OnDestroy(){
        if(MSFClientController.singleton != null){
            MSFClientController.singleton.ShowMenuCamera(true);
        }
    }
}
