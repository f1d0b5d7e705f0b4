/*
 * Keeps a text label showing a slider's value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderHandler : MonoBehaviour
{
    public Text valueText;
    public Slider slider;

    public void OnValeuChanged()
    {
        // Uses the float's default ToString format.
        valueText.text = slider.value.ToString();
    }
}
