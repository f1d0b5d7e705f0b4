/*
 * Moves a fruit sprite in screen coordinates from a start point to an end point, then destroys its
 * parent object on arrival. Initialize picks the points and must run before anything moves.
 */
using UnityEngine;

public class FruitController : MonoBehaviour {

    public float speed = 0.05f;
    /// <summary>
    /// Arrival distance, in the same screen-pixel units as the positions.
    /// </summary>
    public float closeEnought = 30;

    Vector2 startPos;
    Vector2 endPos;
    bool lerp = false;

    void Start () {
		
	}

    void Update()
    {
        if (lerp)
        {
            // Each frame moves speed of the remaining gap, so the motion slows as it nears the end
            // and depends on frame rate; with 0.05 and a 600-pixel gap, the first frame leaves
            // 570.
            transform.position = Vector2.Lerp(transform.position, endPos, speed);
            if (Vector2.Distance(transform.position, endPos) <= closeEnought)
            {
                // The parent is the object that holds every fruit of one animation, so the first
                // fruit to arrive removes all of them.
                Destroy(transform.parent.gameObject);
            }
        }
    }

    public void Initialize (Vector2 startPos, Vector2 endPos, Camera cam)
    {
        this.startPos = startPos;
        this.endPos = endPos;

        // The random point lies in the area between 30%-55% of the viewport width and 20%-45% of
        // its height.
        Vector2 point1 = cam.ViewportToScreenPoint(new Vector3(0.3f, 0.2f, 0));
        Vector2 point2 = cam.ViewportToScreenPoint(new Vector3(0.55f, 0.45f, 0));

        float x = Random.Range(point1.x, point2.x);
        float y = Random.Range(point1.y, point2.y);

        // A zero vector means "not given", so either end may be replaced by the random point.
        if (startPos == Vector2.zero)
        {
            this.startPos = new Vector2(x, y);
        }
        if (endPos == Vector2.zero)
        {
            this.endPos = new Vector2(x, y);
        }

        transform.position = this.startPos;
        Debug.Log(startPos + " " + endPos);
        lerp = true;
    }
}
