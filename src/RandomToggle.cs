using UnityEngine;

// The random setting that lobbies and challenges send; a Toggle's value change calls OnValueChanged.
public class RandomToggle : MonoBehaviour
{
    public static bool random;

    public void OnValueChanged(bool isOn)
    {
        random = isOn;
    }
}
