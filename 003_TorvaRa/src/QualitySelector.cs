using UnityEngine;
using TorvaRa;

public class QualitySelector : MonoBehaviour
{
    private void Awake()
    {
        // The physics step is tied to the frame rate: 1/30 gives about 0.033 s.
        Application.targetFrameRate = 30;
        Time.fixedDeltaTime = 1.0f / Application.targetFrameRate; // physX framerate should also be 30

        // Screens whose longer side exceeds 1280 px go up one quality level. Smaller screens keep
        // their level but load textures at half resolution.
        float maxScreenRes = Mathf.Max(Screen.height, Screen.width);
        if (maxScreenRes > 1280)
        {
            QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel() + 1); // use higher quality settings on large screens
        }
        else
        {
            QualitySettings.masterTextureLimit = 1; // Use half resolution textures
        }

        MKLog.enableOnRelease = false;
    }
}
