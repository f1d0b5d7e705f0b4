/*
 * Spins the attached Rigidbody through physics at a steady per-axis rate in degrees per second,
 * applied each fixed step.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RotateScript : MonoBehaviour
{
    private Rigidbody rb;
    public Vector3 rotation = new Vector3(0, 40, 0);

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate() {
        // In FixedUpdate deltaTime is the fixed step, so 40 degrees per second at 0.02 s gives 0.8
        // degrees.
        Quaternion deltaRotation = Quaternion.Euler(rotation * Time.deltaTime);
        // Multiplying on the right turns the body about its own local axes.
        rb.MoveRotation(rb.rotation * deltaRotation);
    }
}
