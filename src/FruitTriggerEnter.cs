/*
 * Turns a local player's trigger contact with a Fruit-tagged object into a server destroy command
 * and a fruit-hit count.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FruitTriggerEnter : NetworkBehaviour
{
    PlayerNetworkManager player;
    
    void Start ()
    {
        player = transform.parent.GetComponent<PlayerNetworkManager>();

        // Other players' copies drop this component, so only the owning client reports fruit hits.
        if (!player.isLocalPlayer)
            Destroy(this);
    }

    void OnTriggerEnter(Collider col)
    {
        if (!player.isLocalPlayer)
            return;

        if (col.transform.tag == "Fruit")
        {
            player.CmdDestroyObject(col.transform.gameObject);
            player.playerNetworkStats.FruitHited();
        }
    }
}
