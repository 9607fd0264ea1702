/*
 * Hides itself once its video has been prepared and is no longer playing; back presses are
 * ignored.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.Video;

public class VideoPlayerPanel : Panel
{
    [SerializeField] private VideoPlayer videoPlayer = null;

    public VideoPlayerPanel()
    {
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public override void OnBackPressed()
    {
        //Ignore
    }

    private void Update()
    {
        if (videoPlayer == null)
        {
            return;
        }

        // Waits while the video is preparing or playing; a prepared video that has stopped, or
        // never started, closes the panel.
        if (!videoPlayer.isPrepared || videoPlayer.isPlaying)
        {
            return;
        }

        this.Hide();
    }
}
