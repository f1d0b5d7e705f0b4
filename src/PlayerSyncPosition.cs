using UnityEngine;
using UnityEngine.Networking;

// The player's ball position: where it was before the last shot, and putting it back there.
public class PlayerSyncPosition : NetworkBehaviour
{
    [HideInInspector] public Vector3 lastPosition;

    public void ResetBallToLastPosition()
    {
        PolozLoptu(lastPosition);
    }

    public void PolozLoptu(Vector3 pozicia)
    {
        var rb = GetComponent<PlayerNetworkStats>().ball.GetComponent<Rigidbody>();
        rb.velocity = rb.angularVelocity = Vector3.zero;
        rb.position = lastPosition = pozicia;
    }
}
