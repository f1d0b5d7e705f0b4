using UnityEngine;

// On the player: its controls object (the one holding ClickRenderLineScript).
public class ControlsRef : MonoBehaviour
{
    public GameObject controls;
}
