using UnityEngine;

public class RotatingImage : MonoBehaviour {

    public float speed = 1;

	// Use this for initialization
    void Start()
    {
        if (GetComponent<UnityEngine.UI.Image>() == null)
        {
            Debug.LogError(GetType() + "| Start() - No image found, destroying");
            Destroy(gameObject);
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Speed counts turns per second: 1 gives 360 degrees clockwise each second.
        transform.Rotate(-Vector3.forward, Time.deltaTime * 360 * speed);
	}
}
