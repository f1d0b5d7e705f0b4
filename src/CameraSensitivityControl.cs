/*
 * Holds one shared camera sensitivity, saved in PlayerPrefs with a default of 50. The slider
 * handler stores only whole numbers, and GetSetnsitivity returns a tenth of the value, so 50 gives
 * 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSensitivityControl : MonoBehaviour {

    private static float sensitivity;
    private static bool initialized;

    public Text valueText;
    public Slider slider;


    void Start()
    {
        sensitivity = PlayerPrefs.GetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY, 50);
        slider.value = sensitivity;
        initialized = true;
    }

    public void OnSensitivityChanged(float value)
    {
        sensitivity = (int)value;
        valueText.text = value.ToString();
        PlayerPrefs.SetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY, sensitivity);
    }


    /// <summary>
    /// Lets the camera load the saved value before any slider's Start has run.
    /// </summary>
    public static void Initialize()
    {
        if (!initialized)
        {
            sensitivity = PlayerPrefs.GetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY, 50);
            initialized = true;
        }
    }

        public static float GetSetnsitivity()
    {
        return (sensitivity / 10.00f);
    }
}
