/*
 * Deactivates this panel's parent while the left mouse button is held anywhere outside the panel.
 * Because the parent goes inactive, this panel stops updating until it is shown again.
 */
using UnityEngine;

public class HidePanelClickOutside : MonoBehaviour {

    GameObject parent;

	// Use this for initialization
	void Start ()
    {
        // Cached once, so the object must keep the same parent.
        parent = gameObject.transform.parent.gameObject;
	}
	
	// Update is called once per frame
	void Update ()
    {
        HideIfClickedOutside(gameObject);
	}

    void HideIfClickedOutside(GameObject panel)
    {
        // Checks a held button, not a new press, and hit-tests the panel's rectangle through
        // Camera.main.
        if (Input.GetMouseButton(0) && panel.activeSelf &&
            !RectTransformUtility.RectangleContainsScreenPoint(panel.GetComponent<RectTransform>(), Input.mousePosition, Camera.main))
        {
            parent.SetActive(false);
        }
    }
}
