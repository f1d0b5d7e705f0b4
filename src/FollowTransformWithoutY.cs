using UnityEngine;

public class FollowTransformWithoutY : MonoBehaviour {
    public Transform followedTransform;

    // Update is called once per frame
    public void Update () {
        // Tracks only X and Z; this object's own height is kept, so it stays on its plane.
        transform.position = new Vector3(followedTransform.position.x, transform.position.y, followedTransform.position.z);
	}
}
