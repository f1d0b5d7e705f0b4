using UnityEngine;

// The matchmaking queue (1, 9 or 18 holes): each toggle carries its holes and sets the type when on.
public class QueueTypeToggles : MonoBehaviour
{
    public static int type = 18;

    public int holes = 18;

    public void OnValueChanged(bool isOn)
    {
        if (isOn) type = holes;
    }
}
