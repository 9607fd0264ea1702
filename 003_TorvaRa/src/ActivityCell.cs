/*
 * Shows one activity row with a cat's image, a text and a time. When tapped, it passes the stored
 * cat to a caller-supplied callback once, then drops the callback so later taps do nothing until
 * Configure runs again.
 */
using UnityEngine;
using TMPro;

public class ActivityCell : MonoBehaviour
{

    public delegate void SelectionDelegate(CustomKittyAttributes kitty);
    [SerializeField]
    ManagedImage catImage;
    [SerializeField]
    TextMeshProUGUI description;
    [SerializeField]
    TextMeshProUGUI date;

    private CustomKittyAttributes kitty;

    public SelectionDelegate selectionDelegate;

    public void Configure(CustomKittyAttributes kitty, string info, System.DateTime time, SelectionDelegate selectionDelegate = null)
    {
        this.kitty = kitty;
        this.selectionDelegate = selectionDelegate;

        // With a null cat the image is left untouched, so it keeps whatever sprite it showed
        // before.
        if (kitty != null)
        {
            catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
        }
        description.text = info;
        date.text = time.ToString();
    }
    
    public void OnCatSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(kitty);
        }
        // The callback is cleared even when it was already null, making selection a one-shot per
        // Configure.
        selectionDelegate = null;
    }
}
