/*
 * Reports a local player's contact with the Hole-tagged trigger and plays the hole sound.
 */
using UnityEngine;

public class HoleTriggerEnter : MonoBehaviour {

    PlayerNetworkManager player;
    public SoundManager soundManager;

    void OnTriggerEnter(Collider col)
    {
        if (!player.isLocalPlayer)
            return;

        if (col.transform.tag == "Hole")
        {
            player.HoleHited();
            soundManager.PlayHoleSound();
        }
    }

    void Start()
    {
        player = transform.parent.GetComponent<PlayerNetworkManager>();

        // Copies owned by other players drop this component, so a hole is reported only by its
        // owner.
        if (!player.isLocalPlayer)
            Destroy(this);
    }
}
