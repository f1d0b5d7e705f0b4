using UnityEngine;

public class FollowTransform : MonoBehaviour {

    public Transform followedTransform;

	// Update is called once per frame
	void Update () {
        // Copies world position every frame; followedTransform must be assigned before Update
        // runs.
        transform.position = followedTransform.position;
	}
}
