using UnityEngine;

public class BoxKlietka : MonoBehaviour {

    /// <summary>
    /// A ball leaving this trigger volume is put back at its last position, only for its local
    /// owner.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        if(other.gameObject.tag == "Ball")
        {
            PlayerSyncPosition player = other.transform.parent.GetComponent<PlayerSyncPosition>();
            if(player != null && player.isLocalPlayer)
            {
                // osetrenie lietania lopty kam sa len dalo mimo kolajdera terenu (cize ju nebudeme simulovat holu in one)
                player.ResetBallToLastPosition();
            }
        }
    }

}
