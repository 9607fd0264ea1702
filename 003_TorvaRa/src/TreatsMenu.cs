/*
 * Holds a one-shot delegate that OnTreat calls with the KittyController above this menu, and
 * points the menu's canvas at the world-space UI camera.
 */
using UnityEngine;

/// <summary>
/// A button over a cat that picks it to receive the treat being given.
/// </summary>
public class TreatsMenu : MonoBehaviour
{
    [SerializeField] private KittyButton treatButton;

    public SelectedDelegate selectedDelegate;

    void Start()
    {
        var specificCanvas = GetComponentInChildren<Canvas>();
        if (specificCanvas != null && MasterCamera.Instance != null)
        {
            specificCanvas.worldCamera = MasterCamera.Instance.WorldSpaceUICam;
        }
    }

    public void SetSelectedDelegate(SelectedDelegate selectedDelegate = null)
    {
        this.selectedDelegate = selectedDelegate;
    }

    public void OnTreat()
    {
        // Cleared before the call, so each SetSelectedDelegate allows one pick and the delegate
        // may set a new one; a later press does nothing.
        SelectedDelegate action = selectedDelegate;
        selectedDelegate = null;
        if (action != null)
        {
            action(transform.GetComponentInParent<KittyController>());
        }
    }

    public delegate void SelectedDelegate(KittyController kitty);
}
