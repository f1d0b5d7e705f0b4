/*
 * Damps the local player's ball while it rests on "Draha" surfaces. When AngleCalculator reports a
 * slope below uholNaLerp and the speed is at most velocityToSlow, each contact step lerps velocity
 * toward zero. WasShooted pauses this damping for one second so a fresh shot is not slowed.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Rigidbody))]
public class BallSlowing : MonoBehaviour {


    #region Premenne

    private bool isWaiting = false;

    private Rigidbody rb;
    private AngleCalculator angleCalc;

    public float velocityToSlow = 0.5f;
    public float lerpingTime = 0.3f;
    public float uholNaLerp = 2.0f;


    #endregion Premenne

    // Use this for initialization
    void Start()
    {
        // Destroy takes effect after the current frame's updates, so the assignments below still
        // run on remote copies.
        if (!transform.parent.GetComponent<PlayerNetworkManager>().isLocalPlayer)
        {
            Destroy(this);
        }

        rb = GetComponent<Rigidbody>();
        angleCalc = GetComponent<AngleCalculator>();
    }

    void FixedUpdate()
    {
        
    }

    public void OnCollisionStay(Collision col)
    {
        if (col.transform.tag == "Draha")
        {
            if (!isWaiting)
            {
                if (angleCalc.GetAngle() < uholNaLerp)
                {
                        if (rb.velocity.magnitude <= velocityToSlow)
                        {
                            // A lerp factor of 0.3 removes 30% of the velocity per contact step,
                            // so a speed of 0.5 becomes 0.35.
                            rb.velocity = Vector3.Lerp(rb.velocity, Vector3.zero, lerpingTime);
                        }
                }

            }
        }
    }

	public void WasShooted()
	{
		StartCoroutine (WaitForSlowing ());
	}

	IEnumerator WaitForSlowing()
	{
		this.isWaiting = true;
		yield return new WaitForSeconds (1.0f);
		this.isWaiting = false;
	}

}
