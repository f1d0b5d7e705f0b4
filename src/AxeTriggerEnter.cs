/*
 * On the local player only, reports trigger hits from objects tagged "Axe" to the parent's
 * PlayerNetworkManager; every other copy removes this component at Start.
 */
using UnityEngine;

public class AxeTriggerEnter : MonoBehaviour {

    private PlayerNetworkManager player;

	// Use this for initialization
	void Start () {
        player = transform.parent.GetComponent<PlayerNetworkManager>();
        if (!player.isLocalPlayer)
            Destroy(this);
	}

    void OnTriggerEnter(Collider other)
    {
        if (!player.isLocalPlayer)
            return;

        if (other.tag.Equals("Axe"))
        {
            player.HitedByAxe();
        }
    }

}
