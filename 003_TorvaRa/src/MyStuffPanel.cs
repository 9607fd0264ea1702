/*
 * Menu that leads to the collection, the inventory or the photo album. Each button hides this
 * panel through HideThenDo, so the next panel opens only after this one has finished hiding. The
 * tutorial methods lock the menu down to one pulsing button and restore it, and back closes the
 * menu only while the close button allows it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "My Stuff" menu: the cat collection, the inventory and the photo album.
/// </summary>
public class MyStuffPanel : Panel
{
    [SerializeField]
    private KittyButton collectionButton;
    [SerializeField]
    private KittyButton inventoryButton;
    [SerializeField]
    private KittyButton photoAlbumButton;
    [SerializeField]
    private KittyButton closeButton;

    /// <summary>
    /// A new array is built on each read, and a button that is not assigned shows up as null, so
    /// every loop over it checks for null.
    /// </summary>
    private IEnumerable<KittyButton> Buttons => new KittyButton[] { collectionButton, inventoryButton, photoAlbumButton, closeButton };

    public void CollectionButtonPressed()
    {
        HideThenDo(() => Singleton<PanelManager>.Instance.ShowPanel(typeof(CollectionPanel), false));
    }

    public void InventoryButtonPressed()
    {
        HideThenDo(() => Singleton<PanelManager>.Instance.ShowPanel(typeof(InventoryPanel), false));
    }

    public void PhotoAlbumButtonPressed()
    {
        HideThenDo(() => Singleton<PanelManager>.Instance.ShowPanel(typeof(PhotoAlbumPanel), false));
    }

    /// <summary>
    /// For the tutorial: only the collection button can be pressed, and it pulses.
    /// </summary>
    public void ForceCollectionButton()
    {
        foreach (KittyButton button in Buttons)
        {
            if (button != null)
            {
                button.Interactable = button == collectionButton;
            }
        }

        if (collectionButton != null)
        {
            collectionButton.Pulsing = true;
        }
    }

    public void ReturnToNormal()
    {
        foreach (KittyButton button in Buttons)
        {
            if (button != null)
            {
                button.Interactable = true;
                button.Pulsing = false;
            }
        }
    }

    public override void OnBackPressed()
    {
        // During ForceCollectionButton the close button cannot be pressed, so back does nothing. A
        // panel with no close button assigned always closes.
        if (closeButton == null || closeButton.Interactable)
        {
            Hide();
        }
    }
}
