/*
 * Shows the kitty the player has just adopted, with its portrait, its name and rotating light
 * rays. On closing it adds the player's selected kitty to the collection and then calls a one-shot
 * callback.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AdoptedKittyPanel : Panel 
{
    [SerializeField]
    private ManagedImage catImage;
    [SerializeField]
    private TextMeshProUGUI catName;
    [SerializeField]
    private Image lightRays;

    public delegate void CloseDelegate();
    public CloseDelegate closeDelegate;


    protected override void OnShow()
    {
        base.OnShow();

    }

    protected override void OnHide()
    {
        catImage.SetSpriteAsTransparent();

        base.OnHide();
    }

    public void ShowWithKitty(KittyItem kitty, CloseDelegate closeDelegate = null)
    {
        // The callback is stored even when kitty is null, but in that case the panel is not shown.
        this.closeDelegate = closeDelegate;

        if(kitty == null)
        {
            return;
        }

        catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty));
        catName.text = string.Format("{0}!", kitty.Attributes.Name);

        Show();
    }

    void Update()
    {
        if (lightRays != null)
        {
            // Uses unscaled time so the rays keep turning at 50 degrees a second while the game's
            // time scale is zero.
            lightRays.transform.Rotate(new Vector3(0, 0, -50) * Time.unscaledDeltaTime);
        }
    }

    public void OnClose()
    {
        // Adds PlayerKitties' SelectedKitty, not the kitty passed to ShowWithKitty.
        BetterSingleton<PlayerKitties>.Instance.AddToCatCollection(BetterSingleton<PlayerKitties>.Instance.SelectedKitty);

        if (closeDelegate != null)
        {
            closeDelegate();
        }

        // Cleared after the call so a later close cannot fire it again.
        closeDelegate = null;

        Hide();
    }

    public override void OnBackPressed()
    {
        OnClose();
    }
}
