using TMPro;
using UnityEngine;

/// <summary>
/// Shows the build number and a frame-rate readout; it removes itself unless a cloud build manifest
/// exists or this is a debug build.
/// </summary>
public class DebugText : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI debugBuild;
    [SerializeField] TextMeshProUGUI debugFPS;

    float accum = 0f; // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
    /// <summary>
    /// Starts at zero, so the readout first updates on the very first frame.
    /// </summary>
    float timeleft; // Left time for current interval
    float updateInterval = 0.5f;

    void Awake()
    {
        if (UnityCloudBuildManifest.Instance == null && !Debug.isDebugBuild)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (UnityCloudBuildManifest.Instance != null)
        {
            debugBuild.text = "Build: " + UnityCloudBuildManifest.Instance.buildNumber;
        }
        else
        {
            debugBuild.text = string.Empty;
        }
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Adds this frame's rate scaled by timeScale, so a paused game (timeScale 0) reports 0
        // fps.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // Averages the per-frame rates: 30 frames at 60 fps over 0.5 s gives 60.00 fps.
            float fps = accum / frames;
            string format = System.String.Format("{0:F2} fps", fps);
            debugFPS.text = format;

            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
