/*
 * Keeps the camera sensitivity in PlayerPrefs with a default of 50, shared statically so
 * CameraFollow can read it through Initialize and GetSensitivity even before the settings panel
 * starts. Slider changes are truncated to whole numbers and saved.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSensitivityControl : MonoBehaviour
{
    private static float sensitivity;

    public Text valueText;

    public Slider slider;

    private static bool initialized = false;

    void Start()
    {
        sensitivity = PlayerPrefs.GetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY, 50);
        slider.value = sensitivity;
        initialized = true;
    }

    public void OnSensitivityChanged(float value)
    {
        sensitivity = (int)value;
        valueText.text = "" + value;
        PlayerPrefs.SetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY, sensitivity);
    }

    public static void Initialize()
    {
        if (!initialized)
        {
            sensitivity = PlayerPrefs.GetFloat(PlayerPrefsConstants.CAMERA_SENSITIVITY, 50);
            initialized = true;
        }

    }
    public static float GetSensitivity()
    {
        // Divided by ten, so the default 50 yields 5.
        return sensitivity / 10;
    }
}
