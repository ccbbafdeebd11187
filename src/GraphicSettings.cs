/*
 * Turns off vsync, caps the frame rate at 60 and keeps the screen awake.
 */
using UnityEngine;

public class GraphicSettings : MonoBehaviour {

	void Awake () {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
}
