using UnityEngine;

public class FollowTranformRotation : MonoBehaviour {

    public Transform followedTransform;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Copies world rotation every frame; followedTransform must be assigned or Update throws.
        transform.rotation = followedTransform.rotation;
	}
}
