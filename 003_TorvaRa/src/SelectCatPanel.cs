/*
 * Runs a modal picker in which the player taps a cat in the 3D scene, reports that choice to a
 * registered callback, and then closes. Showing the panel locks the camera to the current room,
 * hides the HUD sliding drawer and registers a fresh tap recognizer. Hiding undoes all three and
 * restores the room lock to the value saved at show time. A valid tap or Cancel invokes the
 * selection callback with the cat, or with null, and hides the panel. Callers toggle the close and
 * room-change buttons for first-time and room-change flows.
 */
using UnityEngine;
using UnityEngine.UI;
using Ralleno.Framework20;
using TouchScript.Gestures.TransformGestures;

public class SelectCatPanel : Panel
{
    /// <summary>
    /// Receives the chosen cat, or null when the selection was cancelled.
    /// </summary>
    public delegate void CatSelectionDelegate(KittyController selected);

    public CatSelectionDelegate catSelectionDelegate;

    /// <summary>
    /// While true, taps that hit a cat are ignored; it is reset to false on both show and hide, so
    /// each opening starts unblocked.
    /// </summary>
    private bool blockConfigureTap;
    public bool BlockConfigureTap
    {
        get
        {
            return blockConfigureTap;
        }
        set
        {
            blockConfigureTap = value;
        }
    }

    [SerializeField]
    private KittyButton closeButton;

    [SerializeField]
    private KittyButton changeRoomButton;

    private TKTapRecognizer tapRecognizer;
    /// <summary>
    /// Holds the camera's room lock as it was before showing, so hiding restores that value rather
    /// than always unlocking.
    /// </summary>
    private bool wasLockingInRoomBeforeShow;

    private HUDPanel hud;
    private HUDPanel Hud
    {
        get
        {
            if ( hud == null )
            {
                // Looked up on first use and cached for later calls.
                hud = Singleton<PanelManager>.Instance.GetPanel < HUDPanel >();
            }

            return hud;
        }
    }

    public void ConfigureForFTU()
    {
        closeButton.Interactable = false;
    }

    public void ReturnToNormal()
    {
        changeRoomButton.Interactable = true;
        closeButton.Interactable = true;
    }

	protected override void OnShow ()
	{
		base.OnShow();

        wasLockingInRoomBeforeShow = MasterCamera.Instance.LockPlayerInRoom;
        MasterCamera.Instance.LockPlayerInRoom = true;
        // The recognizer is recreated on every show and removed in OnHide, so each showing has one
        // listener of its own.
        ConfigureTap();
        blockConfigureTap = false;
        Hud.SlidingDrawer.gameObject.SetActive( false );
    }

    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(tapRecognizer);
        
        MasterCamera.Instance.LockPlayerInRoom = wasLockingInRoomBeforeShow;
        blockConfigureTap = false;
        Hud.SlidingDrawer.gameObject.SetActive( true );

        base.OnHide();

    }

    // Just a bit of a hack for a routine workflow.
    private void Update()
    {
        // Runs every frame while the panel is active, so the drawer stays hidden even if other
        // code turns it back on.
        if ( Hud.SlidingDrawer.gameObject.activeSelf )
        {
            Hud.SlidingDrawer.gameObject.SetActive( false );
        }
    }

    public void Cancel()
    {
        if ( catSelectionDelegate != null )
            catSelectionDelegate( null );
        Hide();
    }

    private void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();

        tapRecognizer.gestureRecognizedEvent += ( TKTapRecognizer r ) =>
        {
            Ray ray = Camera.main.ScreenPointToRay( tapRecognizer.touchLocation() );
            RaycastHit hitInfo;
            // The mask 1 << layer limits the ray to the single layer named by
            // Utils.LayerMasks.Kitty, and the ray has no distance limit.
            if ( Physics.Raycast( ray, out hitInfo, Mathf.Infinity, (1 << LayerMask.NameToLayer( Utils.LayerMasks.Kitty ) ) ) )
            {
                if ( blockConfigureTap )
                {
                    return;
                }

                // Only hits on an object carrying a CameraNode count, and the KittyController is
                // read from that object's parent; if the parent has none, the callback still fires
                // with null and the panel hides.
                if ( hitInfo.transform.GetComponent < CameraNode >() != null)
                {
                    KittyController tap = hitInfo.transform.parent.gameObject.GetComponent < KittyController >();

                    if ( tap != null )
                        BetterSingleton<PlayerKitties>.Instance.SelectedKitty = tap.Attributes;

                    if ( catSelectionDelegate != null )
                        catSelectionDelegate( tap );
                    Hide();
                }
            }
        };

        TouchKit.addGestureRecognizer( tapRecognizer );
    }

    public void SetCancelEnabled( bool cancelEnabled )
    {
        closeButton.gameObject.SetActive( cancelEnabled );
    }

    public void SetCatSelectionDelegate( CatSelectionDelegate catSelectionDelegate = null )
    {
        this.catSelectionDelegate = catSelectionDelegate;
    }

    public delegate void HatRoomChangeDelegate();
    public HatRoomChangeDelegate hatRoomChangeDelegate;

    /// <summary>
    /// Passing null clears the callback and hides the room-change button; a non-null delegate shows
    /// it.
    /// </summary>
    public void AllowRoomChange( HatRoomChangeDelegate changeRoomDelegate = null )
    {
        hatRoomChangeDelegate = changeRoomDelegate;
        changeRoomButton.gameObject.SetActive( changeRoomDelegate != null );
    }

    public void ChangeRoomPressed()
    {
        if ( hatRoomChangeDelegate != null )
            hatRoomChangeDelegate();
    }

    public override void OnBackPressed()
    {
        // The back key cancels only while the close button is visible, so after
        // SetCancelEnabled(false) the back key does nothing.
        if ( closeButton.gameObject.activeInHierarchy )
            Cancel();

        return;
    }

}
