/*
 * Shifts this object's position by a given offset, adding to it rather than setting it.
 */
using UnityEngine;

public class BallPositionManager : MonoBehaviour {

    public void AddPositionToBall(Vector3 pos)
    {
        transform.position += pos;
    }
}
