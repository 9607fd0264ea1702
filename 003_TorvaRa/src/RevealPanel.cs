/*
 * Shows a reveal for the room number given to ShowForRoom and closes on any tap or back press; its
 * tap recognizer is added on each show and removed on hide.
 */
using FTUE;
using UnityEngine;

public class RevealPanel : Panel
{
    [SerializeField] private UnityEngine.UI.Image lightRays;
    private TKTapRecognizer tapRecognizer;

    public string roomNumber;

    private void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();

        tapRecognizer.gestureRecognizedEvent += (obj) =>
        {
            Hide();
        };

        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    public void ShowForRoom(string roomNumber)
    {
        this.roomNumber = roomNumber;
        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();
        ConfigureTap();
    }
    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(tapRecognizer);
        base.OnHide();
    }

    private void Update()
    {
        if (lightRays != null)
        {
            // Spins the rays clockwise at 50 degrees per second of unscaled time, so they keep
            // turning while Time.timeScale is 0.
            lightRays.transform.Rotate(0, 0, -50f * Time.unscaledDeltaTime);
        }
    }

    public override void OnBackPressed()
    {
        Hide();
    }
}
