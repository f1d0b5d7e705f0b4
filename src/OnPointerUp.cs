/*
 * Makes a sprite act as a button. It tints on hover, shows disabledColor when not interactable,
 * and on pointer up either invokes onPointerUp or, if not interactable, hides its parent object.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnPointerUp : MonoBehaviour{

	public UnityEngine.Color mouseOverColor;
	public UnityEngine.Color disabledColor;
	[Space]
	public UnityEngine.Events.UnityEvent onPointerUp;
    UnityEngine.Color defaultColor;

    UnityEngine.SpriteRenderer spriteRenderer;
    bool interactable;
    bool wasInitialized;

    /// <summary>
    /// Returns early if SetInteractable already ran, so an earlier SetInteractable(false) is not
    /// overwritten with true.
    /// </summary>
    void Start()
    {
        if (wasInitialized) return;

        Initialize();
        SetInteractable(true);
    }

    void Initialize()
    {
        // Fetched before the guard so every call refreshes the renderer, while defaultColor is
        // captured only on the first call.
        spriteRenderer = GetComponent<UnityEngine.SpriteRenderer>();

        if (wasInitialized) return;

        wasInitialized = true;

        // Getting default color
        defaultColor = spriteRenderer.color;
    }

	public void SetInteractable(bool interactable){

        if (spriteRenderer == null) Initialize();

		this.interactable = interactable;
		spriteRenderer.color = interactable? defaultColor : disabledColor;

	}

    public void PointerUp()
    {
        if (!interactable) {
            transform.parent.gameObject.SetActive(false);
            return;
        }


        UnityEngine.Debug.Log("UP "+name);

        if (onPointerUp != null)
            onPointerUp.Invoke();

	}


    void OnMouseEnter()
    {
        if (!interactable) return;

        spriteRenderer.color = mouseOverColor;
    }

    void OnMouseExit()
    {
        if (!interactable) return;

        spriteRenderer.color = defaultColor;
    }
}
