/*
 * Keeps the camera orbiting the ball at a set offset. Each LateUpdate moves the camera to the ball
 * plus the offset. It then turns by the touch delta, unless the click script reports a drag, a
 * cancel or a control press. Finally it looks at the ball. Each rotation rewrites the stored
 * offset and the yaw angle stupne.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {

	public float distance = 20.0f; // Kamera bude drzat vzdialenost od loptyck

	public ClickRenderLineScript clickScript;

    public Transform ball;

	private Vector3 offset;

    public void Awake()
    {
        CameraSensitivityControl.Initialize();


        // The initial offset keeps the starting direction from the ball but scales it to distance;
        // calling LateUpdate here places the camera at once.
        this.offset = (transform.position - ball.position).normalized * distance;
        LateUpdate();
    }

    public float stupne;

	void Start () {
	
	}

	void Update () {

	}

	void LateUpdate ()
    {
        transform.position = ball.position + offset;
        if (!clickScript.wasDraged && !clickScript.canceled && !clickScript.controlsPressed)
        {
            this.CameraRotation(clickScript.lastTouchPos.x - clickScript.currentTouchPos.x, clickScript.lastTouchPos.y - clickScript.currentTouchPos.y);
            // Consumes the delta so the same movement is not applied again next frame.
            clickScript.lastTouchPos = clickScript.currentTouchPos;
        }
        
        transform.LookAt(ball.position);

    }

    private float Angle2D(float x1, float y1, float x2, float y2)
    {
        // Gives the heading in degrees on the XZ plane, measured from +X toward +Z.
        return Mathf.Atan2(y2 - y1, x2 - x1) * Mathf.Rad2Deg;
    }

    public void CameraRotation(float xvalue, float yvalue)
    {
        // RotateAround takes degrees, so the pixel delta is scaled by Deg2Rad and the sensitivity:
        // 10 pixels at the default sensitivity of 5 turn about 0.87°.
        float xMovement = xvalue * Mathf.Deg2Rad * CameraSensitivityControl.GetSetnsitivity();
        float yMovement = yvalue * Mathf.Deg2Rad * CameraSensitivityControl.GetSetnsitivity();
        transform.RotateAround(ball.position, transform.up, -xMovement);
        this.RotateYWithCheck(yMovement);
        offset = transform.position - ball.position;
        this.stupne=this.Angle2D(ball.position.x, ball.position.z, transform.position.x, transform.position.z);

        if (ControlsController.actualControlsIndex == 1)
        {
            clickScript.PrepocitajEndLajnyButtons();
        }
    }

    private void RotateYWithCheck(float rotation)
    {
        Vector3 storePos = transform.position;
        transform.RotateAround(ball.position, transform.right, rotation);
        // Undoes any vertical turn that would bring the camera within 3 units of the ball
        // horizontally, which keeps it from passing overhead.
        if (Vector2.Distance(new Vector2(ball.position.x, ball.position.z), new Vector2(transform.position.x, transform.position.z)) < 3f)
        {
            transform.position = storePos;
        }
    }
}
