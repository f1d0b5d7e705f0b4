using UnityEngine;

public class GraphicSettings : MonoBehaviour {

    /// <summary>
    /// Locks the frame rate to 60 with VSync off and keeps the screen awake during play.
    /// </summary>
    void Awake()
    {
        // When developing a mobile game always disable VSync
        QualitySettings.vSyncCount = 0;

        // Then specify the target frame rate
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
}
