/*
 * Switches the ball's Rigidbody to continuous collision detection and caps its angular velocity.
 * The cap is maxAngVel by default, or whichever cap SetPhysicsToBall or SetPhysicsToRandomObject
 * chose.
 */
using UnityEngine;

public class BallStartSetup : MonoBehaviour {

    public float maxAngVel = 140.00f, maxAngVelRandom = 7.00f;

    private bool zmenenePredStartom = false;

    private Rigidbody rb;

	// Use this for initialization
	void Start () {
        rb = GetComponent<Rigidbody>();

        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

        // If either setter ran before Start, its cap is kept rather than overwritten here.
        if (!zmenenePredStartom)
        {
            rb.maxAngularVelocity = maxAngVel;
        }

	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SetPhysicsToBall()
    {
        if (rb == null)
            rb = GetComponent<Rigidbody>();

        rb.maxAngularVelocity = maxAngVel;
        zmenenePredStartom = true;
    }
    public void SetPhysicsToRandomObject()
    {
        if (rb == null)
            rb = GetComponent<Rigidbody>();

        rb.maxAngularVelocity = maxAngVelRandom;
        zmenenePredStartom = true;
    }



}
